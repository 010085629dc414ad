/*
 * Loads one NF-e header into the form's controls. It reads the tax model, purchase order, CFOP
 * list, freight apportionment, taxation and tracking, then enables, disables, shows or hides
 * controls according to fin_nfe, situacao and finalidade_emissao. Later checks override earlier
 * ones, so the last assignment to a control decides its final state. Volumes, products, referenced
 * keys and duplicates are queued onto the dispatcher without being awaited, so those grids fill
 * after the code that follows has run. The method ends by apportioning freight per item through
 * sNFe.RealizarCalculoFiscal and returns the result of the form's tcs task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Xceed.Wpf.Toolkit.Primitives;
using EvreVik.ViewModel;
using EvreVik.NFe_S;

using System.Windows.Threading;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para cadNFe.xam
    /// </summary>
    public partial class cadNFe : Window
    {
        private async Task<bool> LoadFields(classNFeCabecalho c)
        {
            ConfPainelInicial(1, "Aguarde carregando...");
            nDest.Visibility = Visibility.Collapsed;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            btnOpenConhecimento.Visibility = Visibility.Visible;
            btnExcluirNFe.Visibility = Visibility.Collapsed;
            this.ToolTip = null;
            txtMessageStatus.Text = "";
            // Reads the tax model row selected by c.id_modelo into ReaderFilial before any other
            // lookup.
            string Com = String.Format("SELECT * FROM xml_tributos_modelo WHERE id={0}", c.id_modelo);
            ReaderFilial = await ClassFrete.ReaderXMLasync(Com);
            await sAuxNFe.BuscaPedidoCompra(SharedVariables.apps.StrConn, c.id);
            // BuscaPedidoCompra fills sAuxNFe.ListPedCompra. When no order is found it is replaced
            // with an empty object, so the form always holds a non-null purchase order and the
            // order number box is blank.
            if (sAuxNFe.ListPedCompra == null)
            {
                sAuxNFe.ListPedCompra = new ClassPedidoCompraCabec();
                txtNumPedido.Text = "";
            }
            else
                txtNumPedido.Text = sAuxNFe.ListPedCompra.n_documento;

            // Clearing ItemsSource first drops the previous CFOP list while the new one for
            // c.id_filial is awaited.
            cbxPerfilFiscal.ItemsSource = null;
            cbxPerfilFiscal.ItemsSource = await classCFOP.ListaCFOPasync(SharedVariables.apps.StrConn, "", "", c.id_filial);

            // The combo both selects and displays by "id". Its selected value is set to the CFOP
            // id as a string, and SelectedItem is cast back to classCFOP. When nothing matches,
            // the cast yields null and the name box is left empty.
            cbxPerfilFiscal.SelectedValuePath = "id";
            cbxPerfilFiscal.DisplayMemberPath = "id";
            StrIdCfop = c.id_cfop.ToString();
            cbxPerfilFiscal.SelectedValue = c.id_cfop.ToString();
            classCFOP cfop = new classCFOP();
            cfop = cbxPerfilFiscal.SelectedItem as classCFOP;

            txtNomeCfop.Text = cfop != null ? cfop.nome : "";

            // A zero freight on the header clears the freight box. The server-side apportionment
            // below then runs only when the box still holds text.
            if (c.valor_frete == 0)
                edtValorFrete.Text = "";

            if (String.IsNullOrEmpty(edtValorFrete.Text) == false)
                await ClassFrete.RatearFreteEntreOsItens(SharedVariables.apps.StrConn, c.id);

            // Every Equals call on fin_nfe needs it to be non-null, or a NullReferenceException is
            // thrown. This first split enables editing for the listed fin_nfe values or an open
            // note (situacao 0) and locks everything else with a tooltip. The fin_nfe chain
            // further down overrides most of these settings for "2", "4", "1.1" and "1.2".
            if (c.fin_nfe == "2" || c.fin_nfe == "4" || c.fin_nfe.Equals("1.1") || c.fin_nfe.Equals("1.2") || c.situacao == 0)
            {
                ConfPainelInicial(1, "Aguarde carregando...");
                myListChaves.IsEnabled = true;

                btnMySelecionarDestinatario.IsEnabled = edtPesqProd.IsEnabled = edtQtd.IsEnabled = edtPerDesc.IsEnabled
                = edtValor.IsEnabled = edtDesconto.IsEnabled = btnBuscarImposto.IsEnabled = edtPesqProd.IsEnabled = true;

                TabFrete.IsEnabled = edtValorFrete.IsEnabled = true;
                edtQtd.IsEnabled = edtValor.IsEnabled = edtDesconto.IsEnabled = edtTotal.IsEnabled = true;
                btnAdvanced_Calc.IsEnabled = true;

                txtMessage1.Text = sNFe.MensagemFisco(c.fin_nfe);
                btnImpBoleto.Visibility = Visibility.Hidden;
                btnCalcTotalNota.Visibility = Visibility.Visible;
            }
            else
            {
                ConfPainelInicial(1, "Aguarde carregando...");

                myListChaves.IsEnabled = false;

                // TabCobranca is disabled here, but it is re-enabled right after this if/else. So
                // a locked note still ends with the billing tab enabled unless the "1.1" branch
                // disables it again.
                TabCobranca.IsEnabled = TabFrete.IsEnabled
                = btnMySelecionarDestinatario.IsEnabled = edtPesqProd.IsEnabled = edtQtd.IsEnabled
                = edtPerDesc.IsEnabled = edtValor.IsEnabled = edtDesconto.IsEnabled = edtTotal.IsEnabled
                = edtValorFrete.IsEnabled = btnBuscarImposto.IsEnabled = edtPesqProd.IsEnabled = false;

                edtTotalTitulos.IsEnabled = false;

                btnAdvanced_Calc.IsEnabled = false;

                dgvDuplicata.IsEnabled = false;

                txtMessage1.Text = sNFe.MensagemFisco(c.fin_nfe);
                btnDevolucao.Visibility = Visibility.Hidden;
                btnImpBoleto.Visibility = Visibility.Hidden;
                btnCalcTotalNota.Visibility = Visibility.Visible;
                btnOpenConhecimento.Visibility = Visibility.Collapsed;
                btnExcluirNFe.Visibility = Visibility.Collapsed;
                this.ToolTip = "Esta Nota não está mais em aberto, se precisar alterar qualquer informação, abra primeiro uma carta de Correção Eletrônica";
            }
            varsp2.Visibility = Visibility.Visible;
            // Runs for every note after the first split, undoing the TabCobranca disable made in
            // the locked branch.
            TabCobranca.IsEnabled = true;
            TabCobranca.Visibility = Visibility.Visible;

            ConfPainelInicial(1, "Aguarde carregando...");

            // Per-fin_nfe settings that override the first split. For example, fin_nfe "1.1" with
            // situacao 5 is first unlocked above, then fully disabled in the "1.1" branch here.
            if (c.fin_nfe.Equals("2"))
            {
                ConfPainelInicial(1, "Aguarde carregando...");
                myListChaves.IsEnabled = false;

                btnMySelecionarDestinatario.IsEnabled = false;
                // edtPesqProd is set true and then false further down in the same block, so the
                // later false is what remains.
                edtPesqProd.IsEnabled = true;
                edtQtd.IsEnabled = false;
                edtPerDesc.IsEnabled = false;
                edtValor.IsEnabled = false;
                edtDesconto.IsEnabled = false;
                edtTotal.IsEnabled = false;
                edtValorFrete.IsEnabled = false;
                btnBuscarImposto.IsEnabled = false;
                edtPesqProd.IsEnabled = false;
                edtTotalTitulos.IsEnabled = false;

                dgvDuplicata.IsEnabled = false;
                // Looks up the "adornerError" style in application resources. The "as" cast yields
                // null if the resource exists but is not a Style.
                Style styleComplemento = Application.Current.FindResource("adornerError") as Style;
                ajudanFe(0, "Modalidade de Frete", "Esta NF é de carta de correção. Impossível realizar alterações.", styleComplemento, System.Windows.Media.Brushes.Red);
                BoxFrete.IsEnabled = false;

                txtTipoFrete.IsEnabled = false;
                txtMessage1.Text = sNFe.MensagemFisco(c.fin_nfe);
                btnDevolucao.Visibility = Visibility.Hidden;
                btnImpBoleto.Visibility = Visibility.Hidden;
                btnCalcTotalNota.Visibility = Visibility.Visible;


            }
            else
            {
                if (c.fin_nfe.Equals("4"))
                {
                    ConfPainelInicial(1, "Aguarde carregando...");
                    myListChaves.IsEnabled = false;
                    btnMySelecionarDestinatario.IsEnabled = false;
                    edtPesqProd.IsEnabled = true;
                    edtQtd.IsEnabled = true;
                    edtPerDesc.IsEnabled = true;
                    edtValor.IsEnabled = true;
                    edtDesconto.IsEnabled = true;
                    edtTotal.IsEnabled = true;
                    edtValorFrete.IsEnabled = true;
                    btnBuscarImposto.IsEnabled = true;
                    edtPesqProd.IsEnabled = true;
                    edtTotalTitulos.IsEnabled = false;

                    btnAdvanced_Calc.IsEnabled = false;

                    dgvDuplicata.IsEnabled = false;

                    txtMessage1.Text = sNFe.MensagemFisco(c.fin_nfe);
                    btnDevolucao.Visibility = Visibility.Hidden;
                    btnImpBoleto.Visibility = Visibility.Hidden;
                    btnCalcTotalNota.Visibility = Visibility.Visible;

                    // For fin_nfe "4" the open/closed state only changes the warning text. An open
                    // note (situacao 0) also disables the freight box and selects the tenth entry
                    // of txtTipoFrete.
                    if (c.situacao == 0)
                    {
                        Style styleComplemento = Application.Current.FindResource("adornerError") as Style;
                        ajudanFe(0, "Modalidade de Frete", "Esta NF é de Devolução de Mercadorias.", styleComplemento, System.Windows.Media.Brushes.Red);
                        BoxFrete.IsEnabled = false;
                        txtTipoFrete.SelectedIndex = 9;

                    }
                    else
                    {
                        Style styleComplemento = Application.Current.FindResource("adornerError") as Style;
                        ajudanFe(0, "Modalidade de Frete", "Esta NF é de Devolução de Mercadorias. Impossível realizar alterações.", styleComplemento, System.Windows.Media.Brushes.Red);
                    }
                }
                else
                {
                    // "1.1" disables the most controls of any branch, including TabCobranca,
                    // TabFrete and dgvServico, and hides the total-calculation button.
                    if (c.fin_nfe.Equals("1.1"))
                    {
                        ConfPainelInicial(1, "Aguarde carregando...");

                        myListChaves.IsEnabled = false;
                        btnMySelecionarDestinatario.IsEnabled = false;
                        edtPesqProd.IsEnabled = false;
                        edtQtd.IsEnabled = false;
                        edtPerDesc.IsEnabled = false;
                        edtValor.IsEnabled = false;
                        edtDesconto.IsEnabled = false;
                        edtTotal.IsEnabled = false;
                        edtValorFrete.IsEnabled = false;
                        btnBuscarImposto.IsEnabled = false;
                        edtPesqProd.IsEnabled = false;
                        TabCobranca.IsEnabled = false;


                        dgvDuplicata.IsEnabled = false;
                        dgvServico.IsEnabled = false;
                        BoxFrete.IsEnabled = false;
                        TabFrete.IsEnabled = false;
                        BoxFrete.IsEnabled = false;
                        txtTipoFrete.IsEnabled = false;
                        btnAdvanced_Calc.IsEnabled = false;

                        txtMessage1.Text = sNFe.MensagemFisco(c.fin_nfe);
                        btnDevolucao.Visibility = Visibility.Hidden;
                        btnRetornoMercadorias.Visibility = Visibility.Hidden;
                        btnImpBoleto.Visibility = Visibility.Hidden;
                        btnCalcTotalNota.Visibility = Visibility.Hidden;

                        Style styleComplemento = Application.Current.FindResource("adornerError") as Style;
                        ajudanFe(0, "Modalidade de Frete", "Esta NF é de Complemento de Impostos.", styleComplemento, System.Windows.Media.Brushes.Red);
                        txtTipoFrete.IsEnabled = false;
                    }
                    else
                    {
                        if (c.fin_nfe.Equals("1.2"))
                        {
                            ConfPainelInicial(1, "Aguarde carregando...");

                            myListChaves.IsEnabled = false;
                            btnMySelecionarDestinatario.IsEnabled = false;
                            edtPesqProd.IsEnabled = false;
                            edtQtd.IsEnabled = false;
                            edtPerDesc.IsEnabled = false;
                            edtValor.IsEnabled = false;
                            edtDesconto.IsEnabled = false;
                            edtTotal.IsEnabled = false;
                            edtValorFrete.IsEnabled = false;
                            btnBuscarImposto.IsEnabled = false;
                            edtPesqProd.IsEnabled = false;

                            dgvDuplicata.IsEnabled = false;
                            BoxFrete.IsEnabled = false;
                            txtTipoFrete.IsEnabled = false;
                            btnAdvanced_Calc.IsEnabled = false;

                            txtMessage1.Text = sNFe.MensagemFisco(c.fin_nfe);
                            btnDevolucao.Visibility = Visibility.Hidden;
                            btnRetornoMercadorias.Visibility = Visibility.Hidden;
                            btnImpBoleto.Visibility = Visibility.Hidden;
                            btnCalcTotalNota.Visibility = Visibility.Hidden;

                            Style styleComplemento = Application.Current.FindResource("adornerError") as Style;
                            ajudanFe(0, "Modalidade de Frete", "Esta NF é de Complemento de Preço.", styleComplemento, System.Windows.Media.Brushes.Red);
                        }
                        else
                        {
                            // Any fin_nfe other than "2", "4", "1.1" and "1.2" ends with the
                            // editing controls enabled, whatever situacao was in the first split.
                            ConfPainelInicial(1, "Aguarde carregando...");

                            myListChaves.IsEnabled = true;

                            btnMySelecionarDestinatario.IsEnabled = edtPesqProd.IsEnabled = edtQtd.IsEnabled = edtPerDesc.IsEnabled
                         = edtValor.IsEnabled = edtDesconto.IsEnabled = btnBuscarImposto.IsEnabled = edtPesqProd.IsEnabled = true;

                            TabFrete.IsEnabled = edtValorFrete.IsEnabled = true;
                            edtQtd.IsEnabled = edtValor.IsEnabled = edtDesconto.IsEnabled = edtTotal.IsEnabled = true;
                            btnAdvanced_Calc.IsEnabled = true;

                            txtMessage1.Text = sNFe.MensagemFisco(c.fin_nfe);
                            btnDevolucao.Visibility = Visibility.Hidden;
                            btnImpBoleto.Visibility = Visibility.Hidden;
                            btnCalcTotalNota.Visibility = Visibility.Visible;

                        }
                    }
                }
            }

            // For these three values the return and devolução buttons are hidden and key/delete
            // buttons are shown. Otherwise devolução appears only when the form's own c field
            // (this.c, not the parameter) has a non-zero id_destinatario.
            if (c.fin_nfe.Equals("1.2") || c.fin_nfe.Equals("1.1") || c.fin_nfe.Equals("2"))
            {
                btnDevolucao.Visibility = Visibility.Hidden;
                btnRetornoMercadorias.Visibility = Visibility.Hidden;
                btnAddChave.Visibility = Visibility.Visible;
                btnExcluirNFe.Visibility = Visibility.Visible;
            }
            else
            {

                if (this.c.id_destinatario == 0)
                    btnDevolucao.Visibility = Visibility.Hidden;
                else
                    btnDevolucao.Visibility = Visibility.Visible;

                btnRetornoMercadorias.Visibility = Visibility.Visible;

            }

            // finalidade_emissao "10" collapses both add buttons, overriding the visible
            // btnAddChave set just above.
            if (c.finalidade_emissao.Equals("10"))
            {
                btnAddProduto.Visibility = Visibility.Collapsed;
                btnAddChave.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnAddProduto.Visibility = Visibility.Visible;
                btnAddChave.Visibility = Visibility.Visible;
            }

            // This visibility does not last: nDest is collapsed again just before the method
            // returns.
            if (c.cliente_id != null)
                nDest.Visibility = Visibility.Visible;
            else
                nDest.Visibility = Visibility.Collapsed;

            // Taxation and tracking are awaited in order before freight and payment fields are
            // filled.
            await BuscarTributacao();
            await BuscaTracking();

            btnCPF_CNPJ.IsEnabled = true;

            // Freight lookup is skipped for finalidade_emissao "10", the same case that hides the
            // add buttons.
            if (c.finalidade_emissao != "10")
                sVolume.BuscarFrete(this);

            txtIdentVolume.Text = "";
            autoMarca.Text = "";
            autoEspecie.Text = "";

            // Payment form and note type are selected by value, so they show an item only when the
            // combo holds a matching value.
            cbxFormaPagto.SelectedValue = c.forma_pagto;

            if (c.cliente_id != null)
            { nforum.Text = c.cliente_fiscal_tipo; }
            else { nforum.Text = ""; }


            nfilial.Text = c.id_filial.ToString();

            nfilial2.Text = c.id_filial.ToString();

            cbxTipoNota.SelectedValue = c.finalidade_emissao;

            // Task.Run only posts to the dispatcher, so the async lambda runs on the UI thread
            // where grid assignment is allowed. Being cast to Action, it is async void: LoadFields
            // does not wait for it, and its exceptions surface on the dispatcher.
            Task.Run(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(async () =>
                {
                    await sVolume.BuscaVolumes(SharedVariables.apps.StrConn, c.id);
                    GridVolumes.ItemsSource = sVolume.ListNFeVolumes;

                }));
            });

            // Awaited directly, unlike the queued loads around it.
            await ResumoDestinatario();

            Task.Run(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(async () =>
                {
                    // Products are fetched by the form's id_nfe and StrConn fields, not by c.id.
                    // After the list arrives, the add button's label and tag are chosen.
                    GridProduto.ItemsSource = await s_NfeProduto.ListaNFeProduto(StrConn, id_nfe.ToString(), "ID_NFE", 0, "", "");

                    if (GridProduto.ItemsSource != null && GridProduto.Items.Count > 0)
                    {
                        // Only notes outside the four special fin_nfe values look at Habilit: true
                        // gives tag "EA", false gives "ED". The special values always get "ED".
                        // The label reads "Editar" in every case.
                        if (!c.fin_nfe.Equals("2") && !c.fin_nfe.Equals("4") && !c.fin_nfe.Equals("1.1") && !c.fin_nfe.Equals("1.2"))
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
                            imgAddTitulo.Tag = "ED";
                            txtBtnAdd.Text = "Editar";
                        }
                    }
                    else
                    {

                        // An empty product grid clears the item entry boxes and help texts and
                        // sets the tag to "AD".
                        edtQtd.Text = "";
                        edtValor.Text = "";
                        edtDesconto.Text = "";
                        edtTotal.Text = "";
                        edtPesqProd.Text = "";
                        TextAjudaDesc.Text = "";
                        TextAjudaCod.Text = "";
                        imgAddTitulo.Tag = "AD";

                    }

                    // Referenced keys are loaded last inside this queued block. That is after the
                    // product grid is filled, and usually after LoadFields has read
                    // myListChaves.Items.Count below.
                    myListChaves.ItemsSource = await sAuxNFe.BuscaChavesReferenciadas(SharedVariables.apps.StrConn, c.id);
                }));
            });

            Task.Run(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(async () =>
                {
                    // Duplicates are fetched by the form's id_nfe and id_destinatario fields. The
                    // same block then reads s_Duplicata.ListDuplicataNFe.
                    GridTitulo.ItemsSource = await s_Duplicata.BuscaDuplicataNFe(StrConn, id_nfe, id_destinatario, "NFE");

                    // Each duplicate's bank is checked in turn and each result overwrites the
                    // column visibility. For example, with banks A (homologated) then B (not), the
                    // boleto column ends hidden.
                    if (s_Duplicata.ListDuplicataNFe != null)
                    foreach (var cc in s_Duplicata.ListDuplicataNFe)
                    {
                        var GerarBoleto = await s_Duplicata.BoletoHomologado(SharedVariables.apps.StrConn, cc.cod_banco);

                        if (GerarBoleto == true)
                        { columGerarBoleto.Visibility = Visibility.Visible; }
                        else
                        { columGerarBoleto.Visibility = Visibility.Hidden; }
                    }

                    // With duplicates present the label is "Editar"; with an empty list it is
                    // "Add..". Habilit with a non-special fin_nfe chooses the "EA"/"AA" tags,
                    // otherwise "ED"/"AD".
                    if (s_Duplicata.ListDuplicataNFe != null)
                    {
                        if (s_Duplicata.ListDuplicataNFe.Count > 0)
                        {

                            if (Habilit && !c.fin_nfe.Equals("2") && !c.fin_nfe.Equals("4") && !c.fin_nfe.Equals("1.1") && !c.fin_nfe.Equals("1.2"))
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
                            if (Habilit && !c.fin_nfe.Equals("2") && !c.fin_nfe.Equals("4") && !c.fin_nfe.Equals("1.1") && !c.fin_nfe.Equals("1.2"))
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
                        }
                    }
                    else
                    {
                        // When the duplicate list is null, only txtBtnAdd's Tag is set and
                        // imgAddTitulo keeps its previous tag.
                        txtBtnAdd.Tag = "AE";
                    }
                }));
            });

            // This count is read when this line runs, not after the queued key load, so it
            // reflects whatever myListChaves held at that moment.
            if (myListChaves.Items.Count == 0)
            {
                btnAddProduto.Visibility = Visibility.Collapsed;
                btnAddChave.Visibility = Visibility.Collapsed;
                btnDevolucao.Visibility = Visibility.Collapsed;
                btnRetornoMercadorias.Visibility = Visibility.Collapsed;
            }


            // For each duplicate row the handshake "Mensagem" is read again. "CONFIRMADO" makes
            // columns 1, 2 and 6–10 read-only and hides the add buttons; any other value reopens
            // them. Every row writes the same controls, so with zero rows none of this runs and
            // the last row's reading decides.
            for (int i = 0; i < dgvDuplicata.Items.Count; i++)
            {
                string Mensagem = SharedVariables.sHandShake.GetResultado(StrConn, "Mensagem");
                DataGridRow row = this.dgvDuplicata.GetRow(i);
                if (Mensagem.Equals("CONFIRMADO"))
                {
                    dgvDuplicata.Columns[1].ReadOnly = true;
                    dgvDuplicata.Columns[2].ReadOnly = true;
                    dgvDuplicata.Columns[6].ReadOnly = true;
                    dgvDuplicata.Columns[7].ReadOnly = true;
                    dgvDuplicata.Columns[8].ReadOnly = true;
                    dgvDuplicata.Columns[9].ReadOnly = true;
                    dgvDuplicata.Columns[10].ReadOnly = true;
                    btnAddChave.Visibility = Visibility.Hidden;
                    btnAddProduto.Visibility = Visibility.Hidden;

                    // In both the confirmed and unconfirmed cases the four special fin_nfe values
                    // collapse the delete button. Otherwise it is hidden when confirmed and
                    // visible when not.
                    if (c.fin_nfe.Equals("2") || c.fin_nfe.Equals("4") || c.fin_nfe.Equals("1.1") || c.fin_nfe.Equals("1.2"))
                    {
                        btnExcluirNFe.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btnExcluirNFe.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    dgvDuplicata.Columns[1].ReadOnly = false;
                    dgvDuplicata.Columns[2].ReadOnly = false;
                    dgvDuplicata.Columns[6].ReadOnly = false;
                    dgvDuplicata.Columns[7].ReadOnly = false;
                    dgvDuplicata.Columns[8].ReadOnly = false;
                    dgvDuplicata.Columns[9].ReadOnly = false;
                    dgvDuplicata.Columns[10].ReadOnly = false;
                    btnAddChave.Visibility = Visibility.Visible;
                    btnAddProduto.Visibility = Visibility.Visible;

                    if (c.fin_nfe.Equals("2") || c.fin_nfe.Equals("4") || c.fin_nfe.Equals("1.1") || c.fin_nfe.Equals("1.2"))
                    {
                        btnExcluirNFe.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btnExcluirNFe.Visibility = Visibility.Visible;
                    }
                }
            }

            // branco
            Rectangle rec = LoadingRect;
            // Alpha 200 of 255 gives the loading rectangle a mostly opaque white fill.
            Color c1 = Color.FromArgb(200, 255, 255, 255); // white
            rec.Fill = new SolidColorBrush(c1);

            // Local per-item apportionment runs only when the freight box holds text. tNf and tF
            // are form fields seeded from the header's total and freight, and the loop consumes
            // them item by item.
            if (!String.IsNullOrEmpty(edtValorFrete.Text))
            {
                List<ClassListFrete> lc = new List<ClassListFrete>();
                /*rateio do frete*/
                lc = await ClassFrete.ListaFreteAsync(SharedVariables.apps.StrConn, c.id.ToString());

                tNf = c.valor_total;
                tF = c.valor_frete;
                double ImpVal;
                double valor_vfrete;
                string Mensagem;

                for (int i = 0; i < lc.Count; i++)
                {
                    ClassListFrete clist = lc[i];

                    // With a single item the whole freight goes to it. Total 100 and freight 10
                    // give ImpVal 10 and valor_vfrete 110, leaving tNf at -10 and tF at 0.
                    if (lc.Count == 1)
                    {
                        ImpVal = tF;
                        valor_vfrete = tNf + ImpVal;

                        tNf = tNf - valor_vfrete;
                        tF = tF - tF;

                    }
                    else
                    {
                        // The last of several items receives whatever freight remains in tF, added
                        // to the remaining tNf.
                        if (i == lc.Count - 1)
                        {
                            ImpVal = tF;
                            valor_vfrete = tNf + ImpVal;

                            tNf = tNf - valor_vfrete;
                            tF = tF - tF;

                        }
                        else
                        {                            
                            // Earlier items use the ratio of the form's note total
                            // (this.c.valor_total) to the item total. With note 100, item 50 and
                            // tF 10: prec is 200, ImpVal is 0.1 × 100 = 10, and valor_vfrete is
                            // 100 - 10 = 90. That leaves tNf at 10 and tF at 0 for the next item.
                            // An item total of 0 makes prec infinite in double arithmetic rather
                            // than throwing.
                            double DETTotal = new double();
                            DETTotal = Convert.ToDouble(clist.valor_total);
                            double dettotal_nf = new double();
                            dettotal_nf = this.c.valor_total;

                            double prec = (dettotal_nf / DETTotal) * 100;
                            ImpVal = (tF / 100) * (prec - 100);

                            valor_vfrete = (tNf - ImpVal);

                            tNf = tNf - valor_vfrete;
                            tF = tF - ImpVal;
                        }
                    }
                    // A "." decimal separator and "," group separator let the freight box parse
                    // "1,234.50" as 1234.5, whatever the machine culture.
                    System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
                    provider.NumberDecimalSeparator = ".";
                    provider.NumberGroupSeparator = ",";
                    Double impF = 0;
                    // FirstOrDefault returns null when no ICMS row in ListProdnotaICMS has this
                    // item's id, leaving impF at 0.
                    NotaFiscalProdutoICMS cICMS = (from icms in ListProdnotaICMS
                                                   where icms.id == clist.id
                                                   select icms).FirstOrDefault();
                    if (cICMS != null)
                        impF = cICMS.valor_base;

                    // An empty freight box is set to "0.00" before it is parsed below.
                    if (String.IsNullOrEmpty(edtValorFrete.Text))
                        edtValorFrete.Text = "0.00";

                    // Runs the fiscal calculation for each item with its apportioned value and the
                    // header's tax law fields. Each call overwrites txtMessage1, so only the last
                    // item's message stays visible.
                    Mensagem = sNFe.RealizarCalculoFiscal(valor_vfrete,
                                                                    clist.item,
                                                                    clist.id_modelo.ToString(),
                                                                    c.finalidade_emissao,
                                                                    Convert.ToDouble(edtValorFrete.Text, provider),
                                                                    c.fin_nfe,
                                                                    c.cliente_id.ToString(),
                                                                    c.leis_icms,
                                                                    c.leis_pis,
                                                                    c.leis_cofins,
                                                                    c.leis_ipi);
                    txtMessage1.Text = Mensagem;

                }

            }

            TabProdManual.IsEnabled = true;
            var converter = new System.Windows.Media.BrushConverter();
            // Alpha 00 in "#00DDDDDD" makes the CPF/CNPJ button background fully transparent.
            var brush = (System.Windows.Media.Brush)converter.ConvertFromString("#00DDDDDD");

            btnCPF_CNPJ.Background = brush;

            stopwatch.Stop();

            // Free freight clears the freight box after the apportionment above has already used
            // its value.
            if (chkFreteGratis.IsChecked == true)
            {
                edtValorFrete.Text = "";
            }

            nDest.Visibility = Visibility.Collapsed;


            // The returned bool comes from the form's tcs field, not from anything computed here.
            // Reading Result waits until that TaskCompletionSource has been completed.
            return tcs.Task.Result;
        }
    }
}
