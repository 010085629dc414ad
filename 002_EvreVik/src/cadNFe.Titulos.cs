/*
 * Handles three jobs for the invoice (NF-e) window: choosing a CFOP, editing the invoice's
 * receivable titles, and creating commission payables for a sales representative. Choosing a CFOP
 * opens a search dialog, applies rules tied to the chosen code, and for some codes requires a
 * referenced invoice, whose data and key are then copied in. Dialogs return their choices through
 * SharedVariables.apps fields, such as CFOPCod, ChaveNfe, id_nfe_referencia and strTipoNFe, rather
 * than through return values. The Tag values of imgAddChave and imgAddTitulo act as mode flags
 * that decide what the buttons do. Commission titles are either posted as JSON to a web service or
 * inserted straight into nfe_duplicata, depending on SharedVariables.apps.VersaoWeb.
 */
using ClosedXML.Excel;
using EvreVik.ViewModel;
using Microsoft.Win32;
using Npgsql;
using Selects;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ViewModel;
using Path = System.IO.Path;
using SharedVariables;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using MessageBox = System.Windows.MessageBox;
using Microsoft.Reporting.WinForms;
using System.Security.Policy;

namespace EvreVik
{
    public partial class cadNFe : Window
    {

        #region headerCFOP


        /// <summary>
        /// Checks that a client, an NF type and a purpose are chosen. It then sets the shared
        /// search filters, opens the CFOP search, copies the chosen code into the form and applies
        /// rules tied to that code, which may end by asking for a referenced invoice.
        /// </summary>
        private async void btnCFOP_Click(object sender, RoutedEventArgs e)
        {
            // Habilit false means the form is not in edit mode, so the click is ignored.
            if (!Habilit) return;

            // verifica se tem cliente em nota fiscal
            if (edtCliente.Text.Trim().Equals(""))
            {
                MessageBox.Show("Por Favor selecione um Cliente antes de continuar.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                edtCliente.Focus();
                return;
            }
   
            // SelectedIndex -1 means nothing is chosen; opening the dropdown points the user to
            // the missing field.
            if (cbxTipoNf.SelectedIndex == -1)
            {
                MessageBox.Show("Por Favor selecione um Tipo de NFe antes de continuar.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxTipoNf.IsDropDownOpen = true;
                return;
            }

            if (cbxTipoFinalidade.SelectedIndex == -1)
            {
                MessageBox.Show("Por Favor selecione uma Finalidade Emissão antes de continuar.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxTipoFinalidade.IsDropDownOpen = true;
                return;
            }

            // The typed code is handed to the dialog as a starting search. The state flag starts
            // as "F" and becomes "D" when the recipient's state Sigla matches MeuEstado or is
            // empty, or when presence index 1 is selected. For example, Sigla "SP" with MeuEstado
            // "SP" gives "D".
            SharedVariables.apps.BuscCFOP = edtCFOPCod.Text.Trim();
            SharedVariables.apps.CFOP_fora_estado = "F";

            if (Sigla.Equals(SharedVariables.apps.MeuEstado) || string.IsNullOrEmpty(Sigla))
            {
                SharedVariables.apps.CFOP_fora_estado = "D"; // dentro do estado
            }

            if (cbxIndPresenca.SelectedIndex == 1)
            {
                SharedVariables.apps.CFOP_fora_estado = "D"; // dentro do estado
            }

            // Defaults to exit "S" and switches to entry "E" only when the combo text is exactly
            // "0 - Entrada".
            SharedVariables.apps.CFOP_ent_saida = "S";

            if (cbxTipoNf.Text.Equals("0 - Entrada")) SharedVariables.apps.CFOP_ent_saida = "E";

            BuscaCFOP Busca_CFOP = new BuscaCFOP("")
            {
                Owner = this.Owner
            };

            // Only the first character of the purpose text is tested. A purpose starting with "4"
            // pre-filters the CFOP search by "DEVOLU".
            if (cbxTipoFinalidade.Text.Substring(0,1).Equals("4")) // devolucao de venda
            {
                Busca_CFOP.PesquisaPor("DEVOLU", "");
            }

            // The dialog reports its choice through SharedVariables.apps.CFOPCod and CFOPDesc, not
            // through a return value.
            if (Busca_CFOP.ShowDialog() == true)
            {
                edtCFOPCod.Text = SharedVariables.apps.CFOPCod;
                txtcfop.Text = SharedVariables.apps.CFOPDesc;
            }

            // An empty shared code ends the handler here, so none of the code-specific rules below
            // run.
            if (string.IsNullOrEmpty(SharedVariables.apps.CFOPCod)) return;

            // With CFOP 5916 or 6916, the purpose is forced back to index 0 ("1 - NF Normal").
            if ((SharedVariables.apps.CFOPCod.Equals("5916") || SharedVariables.apps.CFOPCod.Equals("6916")) && cbxTipoFinalidade.SelectedIndex != 0)
            {
                MessageBox.Show("Notas de devolução de remessa para conserto deve ser feita com Finalidade Emissão \"1 - NF Normal\"", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxTipoFinalidade.SelectedIndex = 0;
            }

            // With CFOP 5911 or 6911, an existing representative (id_representante > 0) is removed
            // through ExcluirRepresentante.
            if((SharedVariables.apps.CFOPCod.Equals("5911") || SharedVariables.apps.CFOPCod.Equals("6911")) && id_representante > 0)
            {
                MessageBox.Show("Notas de Remessa Grátis não pode ter Representante!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                ExcluirRepresentante();
            }

            // The shared fields are cleared after use so a later search does not pick up this
            // choice.
            SharedVariables.apps.CFOPCod = "";
            SharedVariables.apps.CFOPDesc = "";

            // verifica se deve buscar o chave da NFE referenciada
            if (edtPesqChave.Text.Trim().Equals("") && (edtCFOPCod.Text.Trim().Equals("5124") || edtCFOPCod.Text.Trim().Equals("5125") || edtCFOPCod.Text.Trim().Equals("5902")
                || edtCFOPCod.Text.Trim().Equals("5903") || edtCFOPCod.Text.Trim().Equals("5925") || edtCFOPCod.Text.Trim().Equals("6124") || edtCFOPCod.Text.Trim().Equals("6125")
                || edtCFOPCod.Text.Trim().Equals("6925") || edtCFOPCod.Text.Trim().Equals("6902") || edtCFOPCod.Text.Trim().Equals("5916") || edtCFOPCod.Text.Trim().Equals("6916")
                || edtCFOPCod.Text.Trim().Equals("5556") || edtCFOPCod.Text.Trim().Equals("6556")))
            {
                // This branch runs when no reference key is filled in yet and the CFOP is in the
                // listed set. Tag "A" must be set before the call, because BuscaNotaReferenciada
                // does nothing while the tag is "D". The dialog type used is decided inside
                // BuscaNotaReferenciada from the purpose and CFOP.
                imgAddChave.Tag = "A";
                MessageBox.Show("O tipo de nota fiscal escolhido requer que seja informado uma nota fiscal como referencia. Por favor escolha uma nota fiscal para prosseguir.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                await BuscaNotaReferenciada("ENTRADA");
            }
            else if (edtCFOPCod.Text.Trim().Equals("5922") || edtCFOPCod.Text.Trim().Equals("6922"))
            {
                // For 5922 or 6922, the nature of operation is filled in and freight is set to
                // index 5, with no referenced invoice asked for.
                edtNatOper.Text = "Simples faturamento decorrente de venda p/ entrega futura".ToUpper();
                cbxTipFrete.SelectedIndex = 5;
            } else if(edtCFOPCod.Text.Trim().Equals("5116") || edtCFOPCod.Text.Trim().Equals("6116"))
            {
                // For 5116 or 6116, only the nature of operation text is set.
                edtNatOper.Text = "Venda de produção originada de encomenda p/ entrega futura".ToUpper();
            }
            else if (!edtCFOPCod.Text.Trim().Equals("5949") && !(cbxTipoNf.SelectedIndex == 0 && cbxTipoFinalidade.SelectedIndex == 2)
                     && (edtCFOPCod.Text.Trim().Equals("5929") || edtCFOPCod.Text.Trim().Equals("6929")))
            {
                // For 5929 or 6929, a referenced invoice is requested, except when the NF type is
                // index 0 and the purpose is index 2.
                imgAddChave.Tag = "A";
                MessageBox.Show("O tipo de nota fiscal escolhido requer que seja informado uma nota fiscal como referencia. Por favor escolha uma nota fiscal para prosseguir.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                await BuscaNotaReferenciada("SAIDA");
            }

            // In every branch the key field ends up editable with Tag "A", so the user can still
            // search for or type a reference key afterwards.
            imgAddChave.Tag = "A";
            global::ViewModel.Util.TrocaCor(edtPesqChave, true);

            edtPesqChave.IsReadOnly = false;
        }

        /// <summary>
        /// The manual search passes an empty type; BuscaNotaReferenciada chooses between entry and
        /// exit by itself.
        /// </summary>
        private async void btnBuscaChave_Click(object sender, RoutedEventArgs e)
        {
            await BuscaNotaReferenciada("");           
        }

        /// <summary>
        /// Caso eu passo o tipo de nfe "" ele mesmo descobre se é entrada ou saida
        /// Caso for feito por outra pessoa e ja tenha algo selecionado pode mandar entrada ou saida
        /// </summary>
        private async Task<bool> BuscaNotaReferenciada(string TipoNFe)
        {
            // Tag "D" blocks the lookup and returns false. In that case nothing is shown and
            // nothing is saved.
            if (imgAddChave.Tag.Equals("D")) return false;
            
            string CFOP = edtCFOPCod.Text.Trim();
            // Takes the text before the first '-', trimmed. A purpose text such as "1.4 - x" gives
            // "1.4", which the second branch compares against.
            string TipoDeNota = cbxTipoFinalidade.Text.Split('-')[0].Trim();

            // The first branch covers purposes starting with "2" or "4", NF type index 0 with
            // purpose index 2, and CFOP 5929/6929. It defaults to searching outgoing invoices from
            // any client. A purpose starting with "2" switches it to an incoming search and sets
            // freight to index 5.
            if (cbxTipoFinalidade.Text.Substring(0,1).Equals("2") || 
                cbxTipoFinalidade.Text.Substring(0, 1).Equals("4")
                || (cbxTipoNf.SelectedIndex == 0 && cbxTipoFinalidade.SelectedIndex == 2) ||
                CFOP.Equals("5929") || CFOP.Equals("6929"))
            {
                TipoNFe = "SAIDA";

                BuscaNotaFiscal windows = new BuscaNotaFiscal{ Owner = this.Owner};
                windows.Title = "Busca de Nota Fiscal de Saída";
                windows.ckQualquer.Content = "De Qualquer Cliente";

                if (cbxTipoFinalidade.Text.Substring(0, 1).Equals("2"))
                {
                    TipoNFe = "ENTRADA";
                    cbxTipFrete.SelectedIndex = 5;
                    windows.Title = "Busca de Nota Fiscal de Entrada";
                }

                // UsarCFOP stays empty except for 5929/6929, where it carries the CFOP into
                // AdicionaInfoDaNFeReferenciada.
                string UsarCFOP = "";

                //caso do pc de ajuste de estoque não passa id_destinatario, pois pode selecionar mais de um destinatario
                if (CFOP.Equals("5929") || CFOP.Equals("6929"))                
                {
                    UsarCFOP = CFOP;
                    windows.TipoNota(TipoNFe, 0);
                }
                else
                    windows.TipoNota(TipoNFe, id_destinatario);

                if (windows.ShowDialog() == true)
                {
                    // A null key is turned into "" so the Trim calls below cannot throw.
                    if (string.IsNullOrEmpty(SharedVariables.apps.ChaveNfe)) SharedVariables.apps.ChaveNfe = "";

                    edtPesqChave.Text = SharedVariables.apps.ChaveNfe.Trim();

                    // For codes other than 5929/6929, the referenced invoice's client is added
                    // first, using the invoice type the dialog reported in strTipoNFe.
                    if (!CFOP.Equals("5929") && !CFOP.Equals("6929"))
                        await AddClienteReferenciado(SharedVariables.apps.strTipoNFe);

                    // Copying the referenced invoice's data must succeed before the key is saved.
                    // On failure the method returns false and no key link is written.
                    if (!await AdicionaInfoDaNFeReferenciada(SharedVariables.apps.id_nfe_referencia, SharedVariables.apps.strTipoNFe, UsarCFOP))
                        return false;
                    
                    // Links this invoice (id_nfe) to the referenced one. The type passed here is
                    // the TipoNFe chosen in this method, not the dialog's strTipoNFe.
                    await AddChaveReferenciada(id_nfe, SharedVariables.apps.ChaveNfe.Trim(), id_destinatario, SharedVariables.apps.id_nfe_referencia,  TipoNFe);
                    
                }
            }
            else if (cbxTipoFinalidade.Text.Substring(0, 1).Equals("1") && (CFOP.Equals("6125") || CFOP.Equals("6124")
                || CFOP.Equals("5125") || CFOP.Equals("5124") || CFOP.Equals("5925") || CFOP.Equals("6925")
                || CFOP.Equals("5916") || CFOP.Equals("6916") || CFOP.Equals("5411") || CFOP.Equals("6411") || CFOP.Equals("5902") || CFOP.Equals("5903")
                || TipoDeNota.Equals("1.1") || TipoDeNota.Equals("1.4") || TipoDeNota.Equals("1.5")))
            {
                // The second branch needs a purpose starting with "1" and either a listed CFOP or
                // a purpose prefix of 1.1, 1.4 or 1.5. It always searches incoming invoices from
                // any supplier, filtered by id_destinatario, and sets freight to index 5.
                TipoNFe = "ENTRADA";

                BuscaNotaFiscal windows = new BuscaNotaFiscal{ Owner = this.Owner};
                cbxTipFrete.SelectedIndex = 5;
                windows.Title = "Busca de Nota Fiscal de Entrada";
                windows.ckQualquer.Content = "De Qualquer Fornecedor";
                windows.TipoNota(TipoNFe, id_destinatario);

                if (windows.ShowDialog() == true)
                {
                    if (string.IsNullOrEmpty(SharedVariables.apps.ChaveNfe)) SharedVariables.apps.ChaveNfe = "";

                    edtPesqChave.Text = SharedVariables.apps.ChaveNfe.Trim();

                    // No CFOP is passed on this path, unlike the 5929/6929 case above.
                    if (!await AdicionaInfoDaNFeReferenciada(SharedVariables.apps.id_nfe_referencia, SharedVariables.apps.strTipoNFe, ""))
                        return false;

                    await AddChaveReferenciada(id_nfe, SharedVariables.apps.ChaveNfe.Trim(), id_destinatario, SharedVariables.apps.id_nfe_referencia, TipoNFe);
                }
            }

            // Also returns true when no branch matched or the dialog was cancelled. False comes
            // only from Tag "D" or a failed data copy.
            return true;
        }

        private void cbxCliente_DropDownClosed(object sender, EventArgs e)
        {
        }


        #endregion

        #region habilitEditTitulos

        /// <summary>
        /// Each of the three title fields recalculates through CalcTotalDuplicata when it loses
        /// focus.
        /// </summary>
        private void edtValorOrignal_LostFocus(object sender, RoutedEventArgs e)
        {
            CalcTotalDuplicata();
        }

        private void edtValLiq_LostFocus(object sender, RoutedEventArgs e)
        {
            CalcTotalDuplicata();
        }

        private void edtDescTitulo_LostFocus(object sender, RoutedEventArgs e)
        {
            CalcTotalDuplicata();
        }

        /// <summary>
        /// The result does not depend on what was typed. The net value is always rebuilt from the
        /// invoice total in edtValTotNota, and the discount is always copied from the invoice
        /// discount edtTDesconto, so the "0" fill only lasts until the next line.
        /// </summary>
        private void CalcTotalDuplicata()
        {
            if (string.IsNullOrEmpty(edtDescTitulo.Text))
            {
                edtDescTitulo.Text = "0";
            }

            edtValLiq.Text = Aux.ConverterParaDecimal(edtValTotNota.Text).ToString();
            edtDescTitulo.Text = edtTDesconto.Text;
        }

        #endregion

        #region TITULOS


        /// <summary>
        /// Opens the receivable-title dialog for the selected invoice. imgAddTitulo.Tag is the
        /// mode: "EA" edits the first existing title, "AA" adds a new one, and the read-only tags
        /// "ED" and "AD" make the click do nothing.
        /// </summary>
        private async void btnCalcTitulo_Click(object sender, RoutedEventArgs e)
        {
            object cab = GridNFe.SelectedItem;
            classNFeCabecalho NFeInfo = cab as classNFeCabecalho;
            // A selected invoice header is required because its tipo_cadastro is passed to the
            // title dialog.
            if (NFeInfo == null) return;

            try
            {
                //TELA DE RECEBER

                if (!(imgAddTitulo.Tag.Equals("ED") || imgAddTitulo.Tag.Equals("AD")))
                {
                    // Selects the first row when none is selected, so s_dup resolves whenever the
                    // grid has rows.
                    if (GridTitulo.SelectedIndex == -1) GridTitulo.SelectedIndex = 0;
                    ClassDuplicataNFe s_dup = GridTitulo.SelectedItem as ClassDuplicataNFe;

                    // Editar recebimento
                    if (imgAddTitulo.Tag.Equals("EA"))
                    {
                        // The selection is reset to row 0, but s_dup still holds the item that was
                        // read before the reset.
                        GridTitulo.SelectedIndex = 0;
                        // When s_dup is null in "EA" mode, this block is skipped and the code
                        // falls through to the new-title path below.
                        if (s_dup != null)
                        {
                            cad_titulos _Titulos = new cad_titulos { Owner = this.Owner }; 
                            _Titulos.btnAdd.Visibility = Visibility.Collapsed;
                            // Loads the existing receivable ("REC") for the duplicate's client,
                            // then restores it by title id and invoice id; the zero arguments are
                            // passed as fixed values.
                            await _Titulos.myTag("REC", s_dup.id_clifor, NFeInfo.tipo_cadastro);
                            await _Titulos.Restaurar(s_dup.id, s_dup.id_nf, 0, 0, 0, 0, s_dup.id_clifor);
                            _Titulos.imgAddCliente.Tag = "D";

                            // When the dialog is confirmed, only the payment-term list is reloaded
                            // before returning. The title grid reload further down runs only when
                            // the dialog returns something other than true.
                            if (_Titulos.ShowDialog() == true)
                            {
                                // The new thread only queues work onto the UI dispatcher at Send
                                // priority, so the reload actually runs on the UI thread, after
                                // this handler has returned.
                                new Thread(() =>
                                {
                                    Thread.CurrentThread.Priority = ThreadPriority.Normal;
                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async delegate
                                    {                                        
                                        await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);

                                    }));
                                }).Start();
                                return;
                            }
                            
                            new Thread(() =>
                            {
                                Thread.CurrentThread.Priority = ThreadPriority.Normal;
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async delegate
                                {
                                   
                                    // Rebinds the grid from the database, then reads
                                    // s_Duplicata.ListDuplicataNFe to set the boleto column.
                                    GridTitulo.ItemsSource = await s_Duplicata.BuscaDuplicataNFe(StrConn, id_nfe, s_dup.id_clifor, "NFE");

                                    // caso seja NFe de saida ver se o banco escolhido na NFe habilita geração de boleto
                                    foreach ( ClassDuplicataNFe cc in s_Duplicata.ListDuplicataNFe)
                                    {
                                        // Visibility is overwritten for each duplicate, so the
                                        // last one's bank decides. For example, a homologated bank
                                        // followed by one that is not leaves the column Hidden.
                                        bool GerarBoleto = await s_Duplicata.BoletoHomologado(SharedVariables.apps.StrConn, cc.cod_banco);
                                        columGerarBoleto.Visibility = GerarBoleto ? Visibility.Visible : Visibility.Hidden;                                       
                                    }

                                    // When titles exist, the button reads "Editar" and the tag
                                    // becomes "EA", or "ED" when not editable. With no titles it
                                    // becomes "AA" or "AD".
                                    if (s_Duplicata.ListDuplicataNFe.Count > 0)
                                    {
                                        txtBtnAdd.Text = "Editar";
                                        if (Habilit) imgAddTitulo.Tag = "EA"; else imgAddTitulo.Tag = "ED";
                                    }
                                    else
                                    {
                                        txtBtnAdd.Text = "Add..";
                                        if (Habilit) imgAddTitulo.Tag = "AA"; else imgAddTitulo.Tag = "AD";
                                    }

                                }));
                            }).Start();
                            return;
                        }
                    }

                    // se estiver em branco n tem a chance de adicionar um titulo sem antes escolher uma nota
                    if (id_nfe == 0)
                    {
                        MessageBox.Show("Não é possível gerar Duplicatas.\r\n\r\nSelecione uma Nota Fiscal e tente novamente.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // nova conta a receber

                    cad_titulos Titulos = new cad_titulos { Owner = this.Owner };
                    // Sets up a new receivable whose title number is the invoice id. The number
                    // and NF fields are locked so the link to this invoice cannot be changed in
                    // the dialog.
                    Titulos.TelaChamado("NFe");
                    Titulos.AddTitulo();
                    await Titulos.myTag("REC", id_destinatario, NFeInfo.tipo_cadastro);
                    Titulos.edtNumTitulo.Text = id_nfe.ToString();
                    Titulos.edtNumTitulo.IsEnabled = false;
                    Titulos.edtNumNF.IsEnabled = false;
                    Titulos.edtNumSerieNF.IsEnabled = false;

                    Titulos.DefineClientePelaNfe(id_destinatario, id_nfe);
                    Titulos.imgAddCliente.Tag = "D"; // traz o cliente mas não faz select ao lado

                    // The starting amount depends on the CFOP. When CalcularST says ST applies,
                    // the product total from BuscaValorTotalTitulos is used; otherwise the net
                    // value field is used.
                    string CFOP = edtCFOPCod.Text.Trim();
                    
                    bool CalculaST = false;

                    decimal ValorDeProduto = BuscaValorTotalTitulos();
                    CalculaST = await sAuxNFe.CalcularST(StrConn, CFOP);

                    decimal Valor;
                    if (CalculaST) Valor = ValorDeProduto; else Valor = Aux.ConverterParaDecimal(edtValLiq.Text.Trim());

                    // CFOP 5124, 5125, 6124 and 6125 always use the product total and set method
                    // index 15. For example, with no ST, a net value of 200 and CFOP 5124, the
                    // product total replaces the 200.
                    if (CFOP.Equals("5124") || CFOP.Equals("5125") || CFOP.Equals("6124") || CFOP.Equals("6125"))
                    {
                        Titulos.cbxMetodo.SelectedIndex = 15;
                        Valor = ValorDeProduto;
                    }

                    Titulos.edtValPago.Value = Valor;

                    // After a confirmed save, the payment terms and the title grid are both
                    // reloaded, each through its own dispatched delegate.
                    if (Titulos.ShowDialog() == true)
                    {                        
                        new Thread(() =>
                        {
                            Thread.CurrentThread.Priority = ThreadPriority.Normal;
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async delegate
                            {
                               
                                await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);

                            }));
                        }).Start();

                        new Thread(() =>
                        {
                            Thread.CurrentThread.Priority = ThreadPriority.Normal;
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async delegate
                            {
                                
                                GridTitulo.ItemsSource = await s_Duplicata.BuscaDuplicataNFe(StrConn, id_nfe, id_destinatario, "NFE");

                                // caso seja NFe de saida ver se o banco escolhido na NFe habilita geração de boleto
                                foreach (ClassDuplicataNFe cc in s_Duplicata.ListDuplicataNFe)
                                {
                                    bool GerarBoleto = await s_Duplicata.BoletoHomologado(SharedVariables.apps.StrConn, cc.cod_banco);
                                    columGerarBoleto.Visibility = GerarBoleto ? Visibility.Visible : Visibility.Hidden;
                                }

                                // Unlike the edit path, the tag here is set to "AA" or "EA"
                                // without checking Habilit, based on the grid's item count.
                                if (GridTitulo.Items.Count == 0)
                                {
                                    txtBtnAdd.Text = "Add..";
                                    imgAddTitulo.Tag = "AA";
                                }
                                else
                                {
                                    imgAddTitulo.Tag = "EA";
                                    txtBtnAdd.Text = "Editar";
                                }

                            }));
                        }).Start();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only exceptions raised before the dispatched reloads start reach this catch.
                // Those delegates run later, outside this try.
                email.EnviaErro("NFE - btnCalcTitulo_Click()", ex.ToString());
                MessageBox.Show(ex.ToString());
            }


        }

        // Este cadastro deve ser pesquisado pela conta de fornecedor e tipo titulo = PAG; 
        public async Task<bool> SalvaComicaoRepresentante()
        {
            // Creates one payable commission title for each pair of a positive duplicate and a
            // representative of the client. The payment date is derived from the representative's
            // closing day and due day. Returns false when there is no selected invoice or
            // representative, or when any insert fails.
            int i = 0;
            int DiaPagamento = 0;
            string ndup = "";
            object cab = GridNFe.SelectedItem;
            classNFeCabecalho NFeInfo = cab as classNFeCabecalho;
            if (NFeInfo == null) return false;

            // A zero representative id returns false with nothing written, the same result a
            // failure gives.
            if (id_representante == 0) return false;

            // The id is replaced with the value read by BuscaIdRepresentante before any title is
            // built.
            id_representante = await BuscaIdRepresentante(); // Busca nes.id_representante

            // Duplicates with vdup of 0 or less are skipped. A null or empty representative list
            // writes nothing and still returns true.
            foreach (ClassDuplicataNFe s_dup in s_Duplicata.ListDuplicataNFe.Where(x => x.vdup > 0))
            {
                if (s_Repre.ListRepresentanteDoCliente != null && s_Repre.ListRepresentanteDoCliente.Count != 0)
                {
                    foreach (classRepresentanteDoCliente rep in s_Repre.ListRepresentanteDoCliente)
                    {
                        int Ano = 0;
                        int Mes = 0;
                        int UltimoDiaMes = 0;
                        string datapagar = "";
                        string StringJson = "";

                        // The counter i is shared across all duplicates and representatives. For
                        // invoice 123 with two duplicates and one representative, the numbers are
                        // CV123-1 and CV123-2.
                        ndup = "CV" + edtNNFiscal.Text.Trim() + "-" + (++i);                       

                        // vendeu dia 10 - paga dia 15
                        if (rep.repre_dia_fechamento <= rep.repre_dia_vcto)
                        {
                            Ano = s_dup.dvenc.Year;
                            if (s_dup.dvenc.Day > rep.repre_dia_fechamento)
                            {
                                if (s_dup.dvenc.Month == 12)
                                {
                                    Mes = 1;
                                    Ano += 1;
                                }
                                else
                                {
                                    Mes = s_dup.dvenc.Month + 1;
                                }

                                // The payment day is clamped to the month's length. A due day of
                                // 31 falls on the 30th in a 30-day month; the date is written as
                                // dd.MM.yyyy.
                                UltimoDiaMes = DateTime.DaysInMonth(Ano, Mes);
                                DiaPagamento = rep.repre_dia_vcto;
                                if (rep.repre_dia_vcto > UltimoDiaMes) DiaPagamento = UltimoDiaMes;
                                datapagar = DiaPagamento.ToString("00") + "." + Mes.ToString("00") + "." + Ano.ToString();
                            }

                            // Since closing is at most the due day here, a day on or before
                            // closing always satisfies this test, and payment stays in the same
                            // month. For example, day 5 pays on the 15th.
                            if (s_dup.dvenc.Day <= rep.repre_dia_fechamento && rep.repre_dia_vcto >= s_dup.dvenc.Day)
                            {
                                Mes = s_dup.dvenc.Month;

                                UltimoDiaMes = DateTime.DaysInMonth(Ano, Mes);
                                DiaPagamento = rep.repre_dia_vcto;
                                if (rep.repre_dia_vcto > UltimoDiaMes) DiaPagamento = UltimoDiaMes;
                                datapagar = DiaPagamento.ToString("00") + "." + Mes.ToString("00") + "." + Ano.ToString();
                            }
                        }

                        // vendeu dia 28 - paga dia 10
                        if (rep.repre_dia_fechamento > rep.repre_dia_vcto)
                        {
                            Ano = s_dup.dvenc.Year;
                            if (s_dup.dvenc.Day > rep.repre_dia_fechamento) // passou fechamento
                            {
                                // se passar fechamento foi venda do mes seguinte
                                if (s_dup.dvenc.Month == 12)
                                {
                                    Mes = 1;
                                    Ano += 1;
                                }
                                else
                                {
                                    Mes = s_dup.dvenc.Month + 1;
                                }

                                // Paid in the month after the one the sale counts in.
                                DateTime mesPagamento = new DateTime(Ano, Mes, 1).AddMonths(1);
                                Mes = mesPagamento.Month;
                                Ano = mesPagamento.Year;

                                UltimoDiaMes = DateTime.DaysInMonth(Ano, Mes);
                                DiaPagamento = rep.repre_dia_vcto;
                                if (rep.repre_dia_vcto > UltimoDiaMes) DiaPagamento = UltimoDiaMes;
                                // The clamp and the written date both use that month.
                                datapagar = DiaPagamento.ToString("00") + "." + Mes.ToString("00") + "." + Ano.ToString();
                            }

                            // On or before closing, payment falls in the following month. For
                            // example, closing 28, due 10 and day 5 of March gives payment on the
                            // 10th of April.
                            if (s_dup.dvenc.Day <= rep.repre_dia_fechamento)
                            {
                                if (s_dup.dvenc.Month == 12)
                                {
                                    Mes = 1;
                                    Ano += 1;
                                }
                                else
                                {
                                    Mes = s_dup.dvenc.Month + 1;
                                }                                

                                UltimoDiaMes = DateTime.DaysInMonth(Ano, Mes);
                                DiaPagamento = rep.repre_dia_vcto;
                                if (rep.repre_dia_vcto > UltimoDiaMes) DiaPagamento = UltimoDiaMes;
                                datapagar = DiaPagamento.ToString("00") + "." + Mes.ToString("00") + "." + Ano.ToString();
                            }
                        }

                        // In the web version, the title is sent as a hand-built JSON array through
                        // InsertUpdateTitulo("iComissao"), and a zero result stops the method.
                        // Empty bank, wallet and method values are sent as the quoted text "null".
                        if (SharedVariables.apps.VersaoWeb)
                        {
                            try
                            {
                                StringJson = "[{\"id\":\"0\",\"id_nf\":\"" + id_nfe.ToString() +
                                                "\",\"num_nfe\":\"" + edtNNFiscal.Text.Trim() +
                                                "\",\"num_serie_nf\":\"" + s_dup.num_serie_nf.ToString() +
                                                "\",\"ndup\":\"" + ndup +
                                                "\",\"id_clifor\":\"" + id_representante +
                                                "\",\"id_conta_contabil\":\"158" + 
                                                "\",\"data_lancamento\":\"" + Aux.FormatData_MMddyyyy(DateTime.Now) +
                                                "\",\"dvenc\":\"" + datapagar +
                                                "\",\"vdup\":\"" + Aux.ReplaceVirgula(Aux.TruncarDStr(((s_dup.vdup * rep.comissao)/100),2)) +                              
                                                "\",\"obs\":\"" + "null" +
                                                "\",\"tipo_titulo\":\"" + "PAG" +
                                                "\",\"cod_banco\":\"" + (string.IsNullOrEmpty(s_dup.cod_banco) ? "null" : s_dup.cod_banco) +
                                                "\",\"id_carteira\":\"" + (!s_dup.id_carteira.ToString().Equals("0") ? s_dup.id_carteira.ToString() : "null") +
                                                "\",\"metodpag\":\"" + (!s_dup.metodpag.ToString().Equals("0") ? s_dup.metodpag.ToString() : "null" ) +
                                                "\",\"metodpag_nfe\":\"" + "null" +
                                                "\",\"id_abertura_cx\":\"" + "null" +
                                                "\",\"id_nfs\":\"" + "null" +                                                
                                                "\",\"id_prazo\":\"" + s_dup.id_prazoPag +
                                                "\",\"comissao\":\"" + "T" +
                                                "\",\"indpag\":\"" + 1 +
                                                "\"}]";
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.ToString());
                                return false;
                            }

                            if (await wTitulos.InsertUpdateTitulo("iComissao", StringJson) == 0) return false;
                        }
                        else
                        {
                            try
                            {
                                // Each row opens its own connection with no transaction. Rows
                                // written before a failure are kept, and the method returns false
                                // part-way through.
                                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                                {
                                    Conex1.Open();
                                    // data_lancamento is embedded as text from ToShortDateString
                                    // with '/' replaced by '.', so its layout follows the current
                                    // culture. Every other value goes in as a parameter.
                                    string INSERT = "insert into nfe_duplicata (" +
                                                    "id_nf, id_clifor, ndup, data_lancamento, dvenc, " +
                                                    "id_conta_contabil, vdup, num_nfe, num_serie_nf, " +
                                                    "obs, tipo_titulo, metodpag, cod_banco, id_carteira, " +
                                                    "id_prazo, metodpag_nfe, indpag, comissao, id_dup_comissao, " +
                                                    "nfe_pode_gerar_boleto ) " +
                                                    "values (@id_nf, @id_clifor, @ndup, '" + DateTime.Now.ToShortDateString().Replace("/",".") + "', @dvenc, " +
                                                    "@id_conta_contabil, @vdup, @num_nfe, @num_serie_nf, " + 
                                                    "@obs, @tipo_titulo, @metodpag, @cod_banco, @id_carteira, " +
                                                    "@id_prazo, @metodpag_nfe, @indpag, @comissao, @id_dup_comissao, " +
                                                    "@nfe_pode_gerar_boleto )";

                                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                                    {
                                        pgCom.Parameters.Clear();
                                        pgCom.Parameters.AddWithValue("id_nf", id_nfe);
                                        pgCom.Parameters.AddWithValue("id_clifor", id_representante);
                                        pgCom.Parameters.AddWithValue("ndup", ndup);
                                        pgCom.Parameters.AddWithValue("id_conta_contabil", 158);
                                        // The invoice number is parsed from the text box. Text
                                        // that is not numeric throws, which is reported through
                                        // email.EnviaErro and returns false.
                                        pgCom.Parameters.AddWithValue("num_nfe", Convert.ToInt64(edtNNFiscal.Text.Trim()));
                                        pgCom.Parameters.AddWithValue("num_serie_nf", s_dup.num_serie_nf);

                                        // Uses the same truncated percentage as the web path, kept
                                        // as a decimal.
                                        decimal ValorDu = Aux.Truncar((s_dup.vdup * rep.comissao) / 100, 2);
                                        pgCom.Parameters.AddWithValue("vdup", ValorDu);
                                        pgCom.Parameters.AddWithValue("obs", s_dup.obs);
                                        pgCom.Parameters.AddWithValue("tipo_titulo", "PAG");
                                        pgCom.Parameters.AddWithValue("dvenc", Aux.ConverterParaData(datapagar));
                                        // Zero or empty method, bank and wallet values are stored
                                        // as NULL instead of 0 or "".
                                        if (s_dup.metodpag == 0) pgCom.Parameters.AddWithValue("metodpag", DBNull.Value);
                                        else pgCom.Parameters.AddWithValue("metodpag", s_dup.metodpag);
                                        if (s_dup.cod_banco.Equals("")) pgCom.Parameters.AddWithValue("cod_banco", DBNull.Value);
                                        else pgCom.Parameters.AddWithValue("cod_banco", s_dup.cod_banco);
                                        if (s_dup.id_carteira == 0) pgCom.Parameters.AddWithValue("id_carteira", DBNull.Value);
                                        else pgCom.Parameters.AddWithValue("id_carteira", s_dup.id_carteira);
                                        pgCom.Parameters.AddWithValue("metodpag_nfe", DBNull.Value);
                                        pgCom.Parameters.AddWithValue("id_prazo", s_dup.id_prazoPag);
                                        pgCom.Parameters.AddWithValue("indpag", 1);
                                        // Marks the row as a commission, links it to the source
                                        // duplicate through id_dup_comissao, and keeps boleto
                                        // generation off.
                                        pgCom.Parameters.AddWithValue("comissao", true);
                                        pgCom.Parameters.AddWithValue("id_dup_comissao", s_dup.id);
                                        pgCom.Parameters.AddWithValue("nfe_pode_gerar_boleto", false);

                                        pgCom.ExecuteNonQuery();
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                email.EnviaErro("NFE - SalvaComicaoRepresentante()", ex.ToString());
                                MessageBox.Show(ex.ToString());
                                return false;
                            }
                        }                        
                    }
                }
            }

            // Reached once every duplicate and representative pair has been written.
            return true;
        }

        #endregion


    }
}
