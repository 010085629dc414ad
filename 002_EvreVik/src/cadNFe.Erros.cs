/*
 * Handles most of the invoice window's interaction: the error list, the product and title grids,
 * invoice search, sending and user permissions. Double-clicking an error routes it by its tag to
 * one of three fixes. Product-level errors copy the invoice and product ids into
 * SharedVariables.apps and open NFeProdutoDetalhe on the relevant tab and field. Header-level
 * errors switch this form into edit mode and focus a control, and the rest open their own dialogs.
 * After a confirmed product dialog, AbriDetalhe reloads the products and recalculates totals. The
 * handlers share the id_nfe, InsertOuEdite and Habilit fields and the Tag strings on images such
 * as imgEnv and imgCancelar, which act as mode flags.
 */
using EvreVik.ViewModel;
using Microsoft.Reporting.WinForms;
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;


namespace EvreVik
{
    /// <summary>
    /// Interaction logic for cadNFe.xaml
    /// </summary>
    public partial class cadNFe : Window
    {
        /// <summary>
        /// Processes every selected error in myErros in selection order, matching its tag with
        /// exact, case-sensitive Equals. Nothing happens if no invoice row is selected in GridNFe,
        /// because cab is handed to the product and title windows. Each branch that opens a window
        /// calls ShowDialog, so with several errors selected the dialogs open one after another.
        /// </summary>
        private async void myErros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            classNFeCabecalho cab = GridNFe.SelectedItem as classNFeCabecalho;
            if (cab == null)
                return;

            foreach (classListaErroNFe c in myErros.SelectedItems)
            {
                if (c.tag.Equals("end_entrega"))
                {
                    // The delivery address window receives type "E" and the current invoice id
                    // before it is shown.
                    nfe_end_entrega_retirada window = new nfe_end_entrega_retirada() { Owner = this.Owner };
                    window.TipoEndereco("E", id_nfe);
                    if (window.ShowDialog() == true)
                    {
                    }
                }
                // The chain continues from "end_entrega", so each error runs exactly one branch.
                else if (c.tag.Equals("icms_cst"))
                {
                    // The invoice id, the invoice type and this error's product id are stored in
                    // the shared SharedVariables.apps fields before the detail window is
                    // constructed. The same three assignments start every product-level branch
                    // below.
                    SharedVariables.apps.id_nfe = id_nfe;
                    // The invoice type is the first character of the combo text, so a text
                    // starting with "1" gives 1. Empty text makes Substring throw, and a non-digit
                    // first character makes Convert.ToInt16 throw.
                    SharedVariables.apps.TipoNFe = Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1));
                    SharedVariables.apps.id_prod_nfe = c.id_prod;
                    NFeProdutoDetalhe Detalhe = new NFeProdutoDetalhe(cab)
                    {
                        Owner = this.Owner
                    };
                    // Passes the part of the purpose text before the first '-', trimmed, so "2 -
                    // X" yields "2".
                    Detalhe.tipoNotaFiscal(cbxTipoFinalidade.Text.Split('-')[0].Trim(), "");
                    // Selects the tab and focuses the field before AbriDetalhe shows the dialog,
                    // so the window opens positioned on the CST field.
                    Detalhe.myTabImpostos.SelectedIndex = 0;
                    Detalhe.edtCSTDesc.Focus();
                    // AbriDetalhe is async void and is not awaited. It still runs synchronously up
                    // to its first await, which comes after ShowDialog returns, so the loop
                    // continues only once this dialog closes.
                    AbriDetalhe(Detalhe);
                }
                else if (c.tag.Equals("ind_escala"))
                {
                    SharedVariables.apps.id_nfe = id_nfe;
                    SharedVariables.apps.TipoNFe = Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1));
                    SharedVariables.apps.id_prod_nfe = c.id_prod;
                    NFeProdutoDetalhe Detalhe = new NFeProdutoDetalhe(cab)
                    {
                        Owner = this.Owner
                    };
                    Detalhe.tipoNotaFiscal(cbxTipoFinalidade.Text.Split('-')[0].Trim(), "");
                    // Scale errors open the "other" tab at index 3 and drop the scale combo open,
                    // not a text field.
                    Detalhe.myTabOutros.SelectedIndex = 3;
                    Detalhe.cbxEscala.IsDropDownOpen = true;
                    AbriDetalhe(Detalhe);
                }
                else if (c.tag.Equals("cnpj_fab"))
                {
                    SharedVariables.apps.id_nfe = id_nfe;
                    SharedVariables.apps.TipoNFe = Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1));
                    SharedVariables.apps.id_prod_nfe = c.id_prod;
                    NFeProdutoDetalhe Detalhe = new NFeProdutoDetalhe(cab)
                    {
                        Owner = this.Owner
                    };
                    Detalhe.tipoNotaFiscal(cbxTipoFinalidade.Text.Split('-')[0].Trim(), "");
                    // The manufacturer CNPJ field sits on tax tab index 3.
                    Detalhe.myTabImpostos.SelectedIndex = 3;
                    Detalhe.edtCnpjFab.Focus();
                    AbriDetalhe(Detalhe);
                }
                else if (c.tag.Equals("add_produto"))
                {
                    // Adding a product needs no shared ids; it goes straight to InsertPodutoNFE.
                    InsertPodutoNFE();
                }
                else if (c.tag.Equals("val_unit"))
                {
                    SharedVariables.apps.id_nfe = id_nfe;
                    SharedVariables.apps.TipoNFe = Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1));
                    SharedVariables.apps.id_prod_nfe = c.id_prod;
                    NFeProdutoDetalhe Detalhe = new NFeProdutoDetalhe(cab)
                    {
                        Owner = this.Owner
                    };
                    Detalhe.tipoNotaFiscal(cbxTipoFinalidade.Text.Split('-')[0].Trim(), "");
                    // The unit value field is focused without changing any tab.
                    Detalhe.edtValorUnit.Focus();
                    AbriDetalhe(Detalhe);
                }
                else if (c.tag.Equals("cest"))
                {
                    SharedVariables.apps.id_nfe = id_nfe;
                    SharedVariables.apps.TipoNFe = Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1));
                    SharedVariables.apps.id_prod_nfe = c.id_prod;
                    NFeProdutoDetalhe Detalhe = new NFeProdutoDetalhe(cab)
                    {
                        Owner = this.Owner
                    };
                    Detalhe.tipoNotaFiscal(cbxTipoFinalidade.Text.Split('-')[0].Trim(), "");
                    // SelectAll before Focus makes typing replace the current CEST instead of
                    // appending to it. The NCM branch does the same.
                    Detalhe.edtCest.SelectAll();
                    Detalhe.edtCest.Focus();
                    AbriDetalhe(Detalhe);
                }
                else if (c.tag.Equals("ncm"))
                {
                    SharedVariables.apps.id_nfe = id_nfe;
                    SharedVariables.apps.TipoNFe = Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1));
                    SharedVariables.apps.id_prod_nfe = c.id_prod;
                    NFeProdutoDetalhe Detalhe = new NFeProdutoDetalhe(cab)
                    {
                        Owner = this.Owner
                    };
                    Detalhe.tipoNotaFiscal(cbxTipoFinalidade.Text.Split('-')[0].Trim(), "");
                    Detalhe.edtNCMCod.SelectAll();
                    Detalhe.edtNCMCod.Focus();
                    AbriDetalhe(Detalhe);
                }
                else if (c.tag.Equals("cEnqIPI"))
                {
                    SharedVariables.apps.id_nfe = id_nfe;
                    SharedVariables.apps.TipoNFe = Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1));
                    SharedVariables.apps.id_prod_nfe = c.id_prod;
                    NFeProdutoDetalhe Detalhe = new NFeProdutoDetalhe(cab)
                    {
                        Owner = this.Owner
                    };
                    Detalhe.tipoNotaFiscal(cbxTipoFinalidade.Text.Split('-')[0].Trim(), "");
                    // IPI enquadramento is on tax tab index 1.
                    Detalhe.myTabImpostos.SelectedIndex = 1;
                    Detalhe.edtCodEnqIPI.Focus();
                    AbriDetalhe(Detalhe);
                }
                else if (c.tag.Equals("CFOP"))
                {
                    SharedVariables.apps.id_nfe = id_nfe;
                    SharedVariables.apps.TipoNFe = Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1));
                    SharedVariables.apps.id_prod_nfe = c.id_prod;
                    NFeProdutoDetalhe Detalhe = new NFeProdutoDetalhe(cab)
                    {
                        Owner = this.Owner
                    };
                    Detalhe.tipoNotaFiscal(cbxTipoFinalidade.Text.Split('-')[0].Trim(), "");
                    // The CFOP field is focused on the window's default tab.
                    Detalhe.edtCFOPCod.Focus();
                    AbriDetalhe(Detalhe);
                }
                else if (c.tag.Equals("pICMSUFDest"))
                {
                    SharedVariables.apps.id_nfe = id_nfe;
                    SharedVariables.apps.TipoNFe = Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1));
                    SharedVariables.apps.id_prod_nfe = c.id_prod;
                    NFeProdutoDetalhe Detalhe = new NFeProdutoDetalhe(cab)
                    {
                        Owner = this.Owner
                    };
                    Detalhe.tipoNotaFiscal(cbxTipoFinalidade.Text.Split('-')[0].Trim(), "");
                    // Both interstate ICMS errors, this one and pICMSInter, use tax tab index 4
                    // and differ only in the focused field.
                    Detalhe.myTabImpostos.SelectedIndex = 4;
                    Detalhe.edt_pICMSUFDest.Focus();
                    AbriDetalhe(Detalhe);
                }
                else if (c.tag.Equals("pICMSInter"))
                {
                    SharedVariables.apps.id_nfe = id_nfe;
                    SharedVariables.apps.TipoNFe = Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1));
                    SharedVariables.apps.id_prod_nfe = c.id_prod;
                    NFeProdutoDetalhe Detalhe = new NFeProdutoDetalhe(cab)
                    {
                        Owner = this.Owner
                    };
                    Detalhe.tipoNotaFiscal(cbxTipoFinalidade.Text.Split('-')[0].Trim(), "");
                    Detalhe.myTabImpostos.SelectedIndex = 4;
                    Detalhe.edt_pICMSInter.Focus();
                    AbriDetalhe(Detalhe);
                }
                else if (c.tag.Equals("titulos"))
                {
                    // Unlike the product branches, id_prod_nfe is not set here. c.id_prod is
                    // passed directly to myTag and Restaurar instead.
                    SharedVariables.apps.id_nfe = id_nfe;
                    SharedVariables.apps.TipoNFe = Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1));

                    // Switches this form to its tab at index 2 before the title window opens.
                    TabControlPoduto.SelectedIndex = 2;

                    cad_titulos Detalhe = new cad_titulos()
                    {
                        Owner = this.Owner
                    };

                    Detalhe.TelaChamado("NFe");
                    Detalhe.btnAdd.Visibility = System.Windows.Visibility.Collapsed;
                    // Both loads are awaited before ShowDialog, so the title window is filled
                    // before it becomes modal.
                    await Detalhe.myTag("REC", c.id_prod, cab.tipo_cadastro);
                    await Detalhe.Restaurar(0, id_nfe, 0, 0, 0, 0, c.id_prod);
                    if (Detalhe.ShowDialog() == true)
                    {
                        // The new thread only queues ListaPrazo onto the UI dispatcher at Send
                        // priority. The refresh itself runs on the UI thread, and this method does
                        // not wait for it.
                        new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                        {
                            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Normal;
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                            {
                                await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
                            }));
                        })).Start();
                        // Reloads GridTitulo for this invoice and the error's id with the "NFE"
                        // origin. The loop below reads s_Duplicata.ListDuplicataNFe, not the
                        // returned value.
                        GridTitulo.ItemsSource = await s_Duplicata.BuscaDuplicataNFe(StrConn, id_nfe, c.id_prod, "NFE");

                        // Column visibility is overwritten for each duplicate, so the last one
                        // decides. For example, a homologated bank followed by a non-homologated
                        // one leaves the column Hidden. With no duplicates the column keeps its
                        // previous state.
                        foreach (ClassDuplicataNFe cc in s_Duplicata.ListDuplicataNFe)
                        {
                            bool GerarBoleto = await s_Duplicata.BoletoHomologado(SharedVariables.apps.StrConn, cc.cod_banco);
                            if (GerarBoleto == true)
                            {
                                columGerarBoleto.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                columGerarBoleto.Visibility = System.Windows.Visibility.Hidden;
                            }
                        }

                        // The form enters edit mode only when at least one duplicate exists after
                        // the dialog.
                        if (s_Duplicata.ListDuplicataNFe.Count > 0)
                        {
                            InsertOuEdite = "E";
                            Habilit = true;
                            Habilitado(true);

                            txtBtnAdd.Tag = "E";
                            imgAddTitulo.Tag = "ED";

                            TipTilCancelar.Text = "Cancelar Ação\r\n";
                            TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
                            imgCancelar.Tag = "CA";
                        }
                    }

                }
                else if (c.tag.Equals("ref_nfe"))
                {

                    // Header-level branches share a pattern: mark edit mode ("E"), set Habilit,
                    // enable the controls through Habilitado(true), move to the field and arm the
                    // cancel button with tag "CA" and its tooltip texts.
                    InsertOuEdite = "E";
                    Habilit = true;
                    Habilitado(true);

                    // Tab index 3 holds the access-key search used for referenced invoices.
                    TabControlPoduto.SelectedIndex = 3;
                    edtPesqChave.SelectAll();
                    edtPesqChave.Focus();
                    TipTilCancelar.Text = "Cancelar Ação\r\n";
                    TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
                    imgCancelar.Tag = "CA";

                }
                else if (c.tag.Equals("nat_operacao"))
                {

                    InsertOuEdite = "E";
                    Habilit = true;
                    Habilitado(true);

                    // The operation nature field is on the current tab, so no tab change is made.
                    edtNatOper.SelectAll();
                    edtNatOper.Focus();
                    TipTilCancelar.Text = "Cancelar Ação\r\n";
                    TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
                    imgCancelar.Tag = "CA";

                }
                else if (c.tag.Equals("transp_modfrete"))
                {

                    InsertOuEdite = "E";
                    Habilit = true;
                    Habilitado(true);

                    // The freight mode combo on tab 1 is dropped open for selection.
                    TabControlPoduto.SelectedIndex = 1;
                    cbxTipFrete.IsDropDownOpen = true;
                    TipTilCancelar.Text = "Cancelar Ação\r\n";
                    TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
                    imgCancelar.Tag = "CA";
                }
                else if (c.tag.Equals("transp_especie"))
                {

                    InsertOuEdite = "E";
                    Habilit = true;
                    Habilitado(true);

                    // Tab 1, sub-tab 1 of the transport tabs, is where the volume species is
                    // edited.
                    TabControlPoduto.SelectedIndex = 1;
                    TabInfoTransport.SelectedIndex = 1;
                    TipTilCancelar.Text = "Cancelar Ação\r\n";
                    TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
                    imgCancelar.Tag = "CA";
                }
                else if (c.tag.Equals("TipoOperacao"))
                {

                    InsertOuEdite = "E";
                    Habilit = true;
                    Habilitado(true);

                    // Presence indicator combo on tab 3.
                    TabControlPoduto.SelectedIndex = 3;
                    cbxIndPresenca.IsDropDownOpen = true;
                    TipTilCancelar.Text = "Cancelar Ação\r\n";
                    TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
                    imgCancelar.Tag = "CA";
                }
                else if (c.tag.Equals("cobranca"))
                {

                    InsertOuEdite = "E";
                    Habilit = true;
                    // The billing branch and the ind_final branch also set imgAddTitulo.Tag to
                    // "AA" before enabling the controls.
                    imgAddTitulo.Tag = "AA";
                    Habilitado(true);

                    TabControlPoduto.SelectedIndex = 2;
                    TipTilCancelar.Text = "Cancelar Ação\r\n";
                    TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
                    imgCancelar.Tag = "CA";
                }
                else if (c.tag.Equals("ind_final"))
                {

                    InsertOuEdite = "E";
                    Habilit = true;
                    imgAddTitulo.Tag = "AA";
                    Habilitado(true);

                    TabControlPoduto.SelectedIndex = 3;
                    // Final-consumer indicator combo on tab 3, opened for selection.
                    cbxIndFinal.IsDropDownOpen = true;
                    TipTilCancelar.Text = "Cancelar Ação\r\n";
                    TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
                    imgCancelar.Tag = "CA";
                }
                else if (c.tag.Equals("fone"))
                {
                    // The recipient's id is placed in the shared id_clifor before cad_Fone opens.
                    SharedVariables.apps.id_clifor = id_destinatario;
                    cad_Fone CadFone = new cad_Fone() { Owner = this.Owner };
                    if (CadFone.ShowDialog() == true)
                    {
                        // Only the first phone returned is used, because of the break below. The
                        // number is the area code followed by the digits with dots and dashes
                        // removed, so "11" and "1234-5678" give "1112345678".
                        await s_Fone.ListaFone(StrConn, id_destinatario, -1);
                        foreach (global::ViewModel.classFone f in s_Fone.ListFone)
                        {
                            edtDestFone.Text = f.ddd + f.numerofone.Replace(".","").Replace("-","");
                            classNFeCabecalho frt = GridNFe.SelectedItem as classNFeCabecalho;
                            frt.dest_fone = edtDestFone.Text;
                            // The phone is written to the selected header object and to
                            // nfe_cabecalho, with single quotes doubled inside the SQL literal.
                            await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set dest_fone='" + edtDestFone.Text.Trim().Replace("'", "''") + "' where id='" + frt.id.ToString() + "'");
                            break;
                        }
                    }
                }
                else if (c.tag.Equals("Representante"))
                {
                    // Representative errors only switch to tab index 2.
                    TabControlPoduto.SelectedIndex = 2;
                }
                else
                {
                    // Any other tag reads the invoice XML from PathMeusDocumentos + client name +
                    // "\\" + key + ".xml". In the client name "&" becomes "E" and "/" becomes "-",
                    // so "A&B/C" maps to folder "AEB-C". The XML is copied to the clipboard and
                    // SSL_WebBrowser is opened. Any exception, such as a missing file, is
                    // swallowed and no window opens.
                    try
                    {
                        string readText = File.ReadAllText(this.PathMeusDocumentos + this.edtCliente.Text.Replace("&", "E").Replace("/", "-") + "\\" + this.edtChave.Text + ".xml");
                        Clipboard.SetText(readText);
                        SSL_WebBrowser webBrowser = new SSL_WebBrowser()
                        {
                            Owner = this.Owner
                        };
                        if (webBrowser.ShowDialog() == true)
                        {
                        }
                    }
                    catch (Exception)
                    {

                    }
                }

            }
        }

        /// <summary>
        /// Puts the form's CFOP text in the shared CFOPCod before showing the product window. Only
        /// a true dialog result triggers the refresh; any other result does nothing. It is async
        /// void, so callers cannot await the reload.
        /// </summary>
        private async void AbriDetalhe(NFeProdutoDetalhe DetalheProduto)
        {
            SharedVariables.apps.CFOPCod = edtCFOPCod.Text.Trim();
            if (DetalheProduto.ShowDialog() == true)
            {
                // Reloads all products of id_nfe, then reselects the row whose id equals
                // id_produto and scrolls to it. If no row matches, nothing is selected.
                GridProduto.ItemsSource = await s_NfeProduto.ListaNFeProduto(StrConn, id_nfe.ToString(), "ID_NFE", 0, "", "");
                foreach (classNFeProduto drv in GridProduto.ItemsSource)
                {
                    if (drv.id == id_produto)
                    {
                        GridProduto.SelectedItem = drv;
                        GridProduto.ScrollIntoView(drv);
                        GridProduto.Focus();
                        break;
                    }
                }

                // If no invoice row is selected and s_clifor.ListClifor has entries, index 0 is
                // selected. Totals are recalculated last, after the product list is refreshed.
                if (GridNFe.SelectedItem == null)
                {
                    if (s_clifor.ListClifor.Count > 0)
                    {
                        GridNFe.SelectedIndex = 0;
                    }
                }

                await RecalculaTotais();
            }
            else
            {
            }
        }
        /// <summary>
        /// Sending stops when imgEnv.Tag is "D", which PermissoesUsuarios sets when NFE_EDIT is
        /// denied. It also stops while the volume panel shows unsaved work (tag "A"), sending the
        /// user to that tab.
        /// </summary>
        private void btnEnvNFe_Click(object sender, RoutedEventArgs e)
        {
            if (imgEnv.Tag.Equals("D")) return;

            if ((PainelVolume.IsVisible == true && imgOkVolume.Tag.Equals("A")))
            {
                MessageBox.Show("Salve seu trabalho na aba Transporte/Info. Volume!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                TabControlPoduto.SelectedIndex = 1;
                TabInfoTransport.SelectedIndex = 1;
                return;
            }

            // Only the NFe4_0 path sends. A missing certificate path or password opens
            // CertificadoDigital, and sending continues only if that dialog returns true.
            if ((NFe4_0 == true))
            {
                if (string.IsNullOrEmpty(SharedVariables.apps.CaminhoCertificado) || string.IsNullOrEmpty(SharedVariables.apps.SenhaCertificado))
                {
                    MessageBox.Show("Para usar essa função você precisa de um Certificado Digital Instalado e configurado na sua maquina. Instale o certificado e configure ele no Falcon ERP.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    CertificadoDigital CadCertificado = new CertificadoDigital() { Owner = this.Owner };
                    if (CadCertificado.ShowDialog() != true)
                    {
                        return;
                    }
                }

                // The progress bar is requested before the send starts.
                Progress(true);

                btnEnvNFeSefaz();
            }
        }

        /// <summary>
        /// Changes the progress bar's visibility by queueing the change on the UI dispatcher from a
        /// short-lived thread. The change therefore lands later, once the calling handler yields,
        /// not at the point of the call.
        /// </summary>
        private void Progress(bool Visivel)
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                // Marked background so this thread cannot keep the process alive.
                System.Threading.Thread.CurrentThread.IsBackground = true;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    if (Visivel == true)
                        CarregaProgresBar.Visibility = System.Windows.Visibility.Visible;
                    else
                        CarregaProgresBar.Visibility = System.Windows.Visibility.Collapsed;
                }));
            })).Start();
        }

        /// <summary>
        /// Each wheel notch moves the title selection one row: up when Delta is positive (unless
        /// already at row 0), down otherwise (unless at the last row). With no selection, wheel up
        /// computes -2 and is clamped to 0, and wheel down gives 0.
        /// </summary>
        private void GridTitulo_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            int linha = GridTitulo.SelectedIndex;
            if (e.Delta > 0)
            {
                if (GridTitulo.SelectedIndex != 0)
                {
                    linha--;
                }
            }
            else
            {
                if (GridTitulo.SelectedIndex != GridTitulo.Items.Count - 1)
                {
                    linha++;
                }
            }

            if (linha < 0)
            {
                linha = 0;
            }
            GridTitulo.SelectedIndex = linha;
        }

        private void cbxEmbalagem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Handled is set to true first, so every early return cancels the menu. It is reset to
        /// false only when a row is selected. The delete entry is shown only while Habilit is true.
        /// </summary>
        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true; // Cancela a abertura do menu de contexto

            // Se não houver item selecionado no grid, então deixa o menu sem efeito
            if (GridProduto.SelectedIndex == -1)
            {
                return;
            }

            if (Habilit == false)
            {
                mnExcluir.Visibility = Visibility.Collapsed;
            }
            else
            {
                mnExcluir.Visibility = Visibility.Visible;
            }
            gridMenu.Visibility = Visibility.Visible;


            e.Handled = false; // autoriza a abertura do menu
        }

        /// <summary>
        /// Copies the selected product's quantity, unit value, discount, total and code into the
        /// editing controls. Unit value and discount pass through a string and
        /// Aux.ConverterParaDecimal.
        /// </summary>
        private void GridProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classNFeProduto classNFeProduto = GridProduto.SelectedItem as classNFeProduto;
            if (classNFeProduto != null)
            {
                edtQtd.Value = classNFeProduto.qtd;
                edtValor.Value = Aux.ConverterParaDecimal(classNFeProduto.val_unit.ToString());
                edtDesconto.Value = Aux.ConverterParaDecimal(classNFeProduto.vdesc.ToString());
                edtTotal.Value = classNFeProduto.valor_total;
                edtPesqProd.Text = classNFeProduto.codigo_prod;
                TextAjudaDesc.Text = classNFeProduto.descricao;
                TextAjudaCod.Text = classNFeProduto.codigo_prod;

                // The photo is fetched on the UI dispatcher, queued from a background thread, with
                // the loader visible during the wait. A null result falls back to the packaged
                // "semfoto" image.
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    System.Threading.Thread.CurrentThread.IsBackground = true;
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                    {
                        LoaderImage.Visibility = Visibility.Visible;
                        myFoto.Source = await auxFoto.SelectFoto(classNFeProduto.id_prod, SharedVariables.apps.StrConn);
                        if (myFoto.Source == null)
                        {
                            myFoto.Source = new BitmapImage(new Uri("pack://application:,,,/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                        }
                        LoaderImage.Visibility = Visibility.Collapsed;
                    }));
                })).Start();
            }
        }

        /// <summary>
        /// Wheel handling for the product grid is delegated to the shared mouse helper, as it is
        /// for GridNFe.
        /// </summary>
        private void GridProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridProduto, e);
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Searching is blocked while imgOk.Tag is "A". BuscaConfiguracao is called before the loop
        /// reads tpamb.
        /// </summary>
        private async void btnpesquisa_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("A")) return;

            Progress(true);

            BuscaConfiguracao();

            await s_NfeCab.ListaNFeCab(StrConn, "", edtBusca.Text.Trim());
            foreach (classNFeCabecalho c in s_NfeCab.ListNFeCab)
            {
                // When tpamb is 1, each listed invoice with tpamb 2 and status "T" or "D" is reset
                // in memory to status "D", number 0 and an empty key.
                if (tpamb == 1)
                {
                    if (c.tpamb == 2 && (c.status == "T" || c.status == "D"))
                    {
                        c.status = "D";
                        c.num_nfe = 0;
                        c.chave_nfe = "";
                        // This UPDATE has no id filter. It clears every nfe_cabecalho row with
                        // tpamb = 2 whatever its status, and it runs again for each matching
                        // invoice in the list.
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set num_nfe = null, chave_nfe = NULL, status = 'D' WHERE tpamb = 2");
                    }
                }
            }
            // The grid is bound only after the loop, so it shows the reset values. DadosGridNFe
            // runs before the progress bar is hidden.
            GridNFe.ItemsSource = s_NfeCab.ListNFeCab;
            await DadosGridNFe();
            Progress(false);
       }

        private void GridNFe_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridNFe, e);
        }

        private async void GridNFe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classNFeCabecalho classNFeCabecalho = GridNFe.SelectedItem as classNFeCabecalho;
            if (classNFeCabecalho != null)
            {
                // The clifor list for the invoice's registration type is loaded before DadosGridNFe,
                // which runs even when no invoice is selected.
                await s_clifor.ListaClifor(StrConn, classNFeCabecalho.tipo_cadastro, "SEM_BUSCA", "");
            }
            await DadosGridNFe();
        }

        /// <summary>
        /// Only denied permissions (permissao == false) change anything, so this can only hide or
        /// lock features. A null permission list leaves the window unchanged. NFE_EDIT also sets
        /// imgEnv.Tag to "D", which blocks sending, and NFE_EXCLUIR sets imgCancelar.Tag to "ED".
        /// </summary>
        private void PermissoesUsuarios()
        {
            if (SharedList.appl.uPermissaoTelas != null)
            {
                foreach (global::ViewModel.PermissaoTelas ps in SharedList.appl.uPermissaoTelas)
                {
                    if (ps.cod_tela.Equals("NFE_ADC") && ps.permissao == false) btnAdd.Visibility = Visibility.Collapsed;
                    if (ps.cod_tela.Equals("NFE_EDIT") && ps.permissao == false) { btnEditar.Visibility = Visibility.Collapsed; mncartaCorrecao.Visibility = Visibility.Collapsed; imgEnv.Tag = "D"; }
                    if (ps.cod_tela.Equals("NFE_CANCEL") && ps.permissao == false) mnCancelNF4_0.Visibility = Visibility.Collapsed;
                    if (ps.cod_tela.Equals("NFE_EXCLUIR") && ps.permissao == false) imgCancelar.Tag = "ED";
                }

            }

        }

        /// <summary>
        /// Searches depth-first: each child is tested before its own descendants, and the first
        /// match in child order is returned. It returns null when no descendant of type T exists.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj)
          where T : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is T)
                    return (T)child;

                T childItem = FindVisualChild<T>(child);
                if (childItem != null) return childItem;
            }
            return null;
        }

        /// <summary>
        /// The calculator buttons below each open the popup (IsOpen) of the matching numeric
        /// editor; they change no values themselves.
        /// </summary>
        private void btnCalcQtd_Click(object sender, RoutedEventArgs e)
        {
            edtQtd.IsOpen = true;
        }

        private void btnCalcValor_Click(object sender, RoutedEventArgs e)
        {
            edtValor.IsOpen = true;
        }

        private void btnCalcdesconto_Click(object sender, RoutedEventArgs e)
        {
            edtDesconto.IsOpen = true;
        }

        private void btnCalcDesctoGeral_Click(object sender, RoutedEventArgs e)
        {
            edtTDesconto.IsOpen = true;
        }

        private void btnTotal_Click(object sender, RoutedEventArgs e)
        {
            edtTotal.IsOpen = true;
        }

        private void btnCalcFrete_Click(object sender, RoutedEventArgs e)
        {
            edtFrete.IsOpen = true;
        }

        private void btnCalcSeguro_Click(object sender, RoutedEventArgs e)
        {
            edtSeguro.IsOpen = true;
        }

        private void btnCalcOutrasDesp_Click(object sender, RoutedEventArgs e)
        {
            edtOutrasDesp.IsOpen = true;
        }

        private void btnValorICMSDeson_Click(object sender, RoutedEventArgs e)
        {
            edtValorICMSDeson.IsOpen = true;
        }
    }
}
