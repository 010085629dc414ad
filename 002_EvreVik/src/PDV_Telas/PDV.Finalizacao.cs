/*
 * Runs the checkout of the current ticket in two passes through FinalizarAcaoNoPDV. The first
 * call, while the TelaCobanca payment panel is hidden, applies any merchandise-exchange credit as
 * a discount and loads payments with CarregaPagamentos, which makes the panel visible. The next
 * call, with the panel shown, either prints a local ticket or goes to FINALIZAR_NFCe, which stores
 * the buyer data, numbers the items, writes the XML and transmits it. The operator adds payments
 * in between, through shortcut keys or clicks that open the payment dialog or build a crediário
 * title. The window fields ListPg, RecebendoCrediario, TipoOperacao, TRANSMITINDO and id_nfe carry
 * the state from one step to the next.
 */
using EvreVik.Email;
using EvreVik.NFe;
using EvreVik.Enumeradores;
using EvreVik.PDV_Telas.ClassesAux;
using EvreVik.Relatorios;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ViewModel;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Interação lógica para PDV.xam
    /// </summary>
    /// 
    public partial class PDV : System.Windows.Window
    {
        /// <summary>
        /// Central finish action for the sale. When the payment panel is hidden it prepares and
        /// shows the payments. When the panel is visible it finishes the operation. A crediário
        /// receipt (RecebendoCrediario) takes the same route without an item list.
        /// </summary>
        private async void FinalizarAcaoNoPDV()
        {
            // Stops at once when the initial field validation fails, before anything is saved or
            // shown.
            if (ValidaCamposInicial() == false)
                return;

            // With no items in the grid and no crediário being received there is nothing to
            // finish, so the call does nothing.
            if (GridProduto.Items.Count == 0 && RecebendoCrediario == false)
                return;

            // In "caixa" mode, a ticket with items or a crediário receipt goes straight to
            // TranmiteNFCe. That skips the discount check, the quote conversion and the total
            // recalculation below. If the e-mail box has focus, the call falls through to the
            // general flow instead.
            if (pdv_modo.Equals("caixa") && (GridProduto.Items.Count > 0 || RecebendoCrediario == true))
            {
                if (!edtEmail.IsFocused)
                {
                    TranmiteNFCe();
                    return;
                }
            }

            // The discount on the item being edited may not exceed quantity times unit price.
            // Example: quantity 2 at 10.00 allows up to 20.00, so a discount of 25.00 shows the
            // message and returns focus to the discount box.
            decimal Desconto = Aux.ConverterParaDecimal(edtDescProd.Text);
            if (Desconto > (Aux.ConverterParaDecimal(edtQtd.Text) * Aux.ConverterParaDecimal(edtValor.Text)))
            {
                System.Windows.MessageBox.Show("O valor do desconto " + string.Format("{0:C2}", Desconto) + " não pode ser maior que o valor total do item!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtDescProd.Focus();
                return;
            }

            // For a quote ("O") the operator may turn it into a sale. Answering No keeps "O", and
            // the finishing branch for quotes below does nothing.
            if (TipoOperacao.Equals("O"))
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("Deseja transformar esse orçamento em uma venda?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

                switch (result)
                {
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Yes:
                        TipoOperacao = "V";
                        break;
                }
                
            }

            // Item totals are recalculated only for a sale. A crediário receipt has no cupom items
            // to total.
            if(RecebendoCrediario==false)
                await CalcTotalItem();//FAZ CALCULO DO TOTAL DOS ITENS DO CUPOM

            Atalhos.Visibility = Visibility.Hidden;

            // A visible payment panel means payments were already loaded by an earlier call, so
            // this pass finishes the operation. TRANSMITINDO is set in FINALIZAR_NFCe after a
            // successful transmission, and it blocks a second finish while the first is still
            // being completed.
            if (TelaCobanca.IsVisible == true)
            {
                if (TRANSMITINDO == true)
                    return;

                if (RecebendoCrediario)
                {
                    FinalizaRecCrediario();
                    return;
                }

                if (TipoOperacao.Equals("V"))
                {
                    await ProgresBar(); //Mostrar Label que esta transmitindo, (Carrega a imagem)
                    AllowUIToUpdate(); //Atualizo a tela na hora para aparecer o loade
                    // A ticket without payments is accepted only when merchandise-exchange entries
                    // exist and the amount to pay is zero or less. Example: an exchange credit of
                    // 50.00 against a 50.00 ticket leaves 0.00, so no warning is shown.
                    if (ListPg == null || ListPg.Count == 0)
                    {
                        bool InformeFaltaPagamento = true;
                        if(app.ListAuxTrocaMerc != null && app.ListAuxTrocaMerc.Count > 0)
                        {
                            decimal Valorpagar = Aux.ConverterParaDecimal(edtTotPagar.Text);
                            if (Valorpagar <= 0)
                                InformeFaltaPagamento = false;
                        }

                        if(InformeFaltaPagamento == true)
                        {
                            //BUSCA SE A NOTA NÃO ESTA VAZIA, TIPO TE TROCA EE MERCADORAI E SO O DE TROCA NAO TEM PROBLEMA
                            System.Windows.MessageBox.Show("Não foi informado pagamento para essa Nota!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            CarregaProgresBar.Visibility = Visibility.Hidden;
                            return;
                        }
                        
                    }
                    // Any merchandise-exchange entry forces this count to 0. A count of 0 takes
                    // the local print path instead of issuing an NFC-e.
                    int VerificaSeTemProduto = (from c in s_NFeProduto.ListProduto where c.id_tipo_servico == 0 select c).Count(); //BUSCO NA LISTA DE PRODUTOS TODOS OS PRODUTOS COM ID_TIPO_SERVICO = 0 -> TODOS QUE COMEÇA COM MERCADORIAS RECEBIDAS NO CAIXA

                    if (app.ListAuxTrocaMerc != null && app.ListAuxTrocaMerc.Count > 0)
                        VerificaSeTemProduto = 0;

                    if (VerificaSeTemProduto == 0)
                    {//Quando o produto é igual a 0, significa que tem un Trca de produto (2530) ou Quitação
                        // No products with id_tipo_servico 0, or an exchange present, means no
                        // NFC-e is issued. Only the local ticket is printed.
                        ImpimeCupomModoLite();
                    }
                    else
                    { //Se não for igual a zero emiti a NFCe Delhado
                        // A failure that reports no endpoint listening on http is treated as the
                        // Sefaz being unreachable: the operator is told and the method returns.
                        // Any other exception is passed to email.EnviaErro and only hides the
                        // progress bar, without a message. Execution then continues to the
                        // pet-shop step.
                        try
                        {
                            await FINALIZAR_NFCe(); //mostra a janela de OK, ou status do cupom.
                            CarregaProgresBar.Visibility = Visibility.Hidden;
                        }
                        catch (Exception ex)
                        {
                            /*Quando não conunica com a Sefaz por exemplo, mostra  uma mensagem de "Não foi possível fazer a comunicação com a Sefaz."*/
                            if (ex.ToString().Contains("Não havia um ponto de extremidade em escuta em http"))
                            {
                                email.EnviaErro("PDV - FINALIZAR_NFCe()", ex.ToString());
                                System.Windows.MessageBox.Show("Não foi possível fazer a comunicação com a Sefaz.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                CarregaProgresBar.Visibility = Visibility.Hidden;
                                return;
                            }
                            else
                            {
                                email.EnviaErro("PDV - FINALIZAR_NFCe()", ex.ToString());
                                CarregaProgresBar.Visibility = Visibility.Hidden;
                            }
                            
                        }
                    }

                    //SE FOR PET SHOP, TRATA A NOTIFICAÇÃO DE RAÇÃO
                    if (TipoComercio == (int)ClassEnum.tipo_comercio.Pet_Shop)
                    {
                        // Pet-shop step. For each header, a recipient id of -10 together with a
                        // filled CPF box (not the bare mask) is resolved to a client by CPF. When
                        // several clients match, the last one wins. The client's dt_not_racao is
                        // then cleared once for every product in the feed group
                        // pet_id_grupo_racao.
                        foreach (classNFeCabecalho c in sNfeCab.ListNFeCab)
                        {
                            int id_destinatario = c.id_destinatario;
                            if (c.id_destinatario == -10 && edtCpf.Text.Equals("___.___.___-__") == false && !edtCpf.Text.Trim().Equals(""))
                            {
                                await sClifor.ListaClifor(SharedVariables.apps.StrConn, "TODOS", "CNPJ-CPF", edtCpf.Text.Trim());
                                if (sClifor.ListClifor != null && sClifor.ListClifor.Count > 0)
                                {
                                    foreach (classListClifor cli in sClifor.ListClifor)
                                        id_destinatario = cli.id_clifor;
                                }
                            }

                            foreach (classNFeProduto p in s_NFeProduto.ListProduto)
                            {
                                if (pet_id_grupo_racao == p.id_grupo) //Busco o grupo de ração
                                {
                                    await Update.ExcSql(SharedVariables.apps.StrConn, "update pet_reg_notific set dt_not_racao = null where id_clifor ='" + id_destinatario.ToString() + "';");
                                }
                            }

                        }
                    }



                }
                else if (TipoOperacao.Equals("O"))
                {
                    //Rotina para Orçamento, Aqui nao é necessario emiti NFCe
                }


            }
            else
            {
                //Se for usar Troca de Mercadoria, faz agora Debitando no Cupom
                if (app.ListAuxTrocaMerc != null && app.ListAuxTrocaMerc.Count > 0)
                {
                    // First pass with merchandise exchange: the summed exchange values become the
                    // total discount. Example: entries of 30.00 and 20.00 give 50.00. The text is
                    // formatted as currency, parsed back into each header's tot_vdesc, and saved
                    // on the nfe_cabecalho row for id_nfe.
                    decimal ValorDesc = app.ListAuxTrocaMerc.Sum(x=>x.valor);
                    edtDescTotal.Text = string.Format("{0:C2}", ValorDesc);
                    foreach(classNFeCabecalho c in sNfeCab.ListNFeCab)
                    {
                        c.tot_vdesc = Aux.ConverterParaDecimal(edtDescTotal.Text);
                        await ExecutaComando("update nfe_cabecalho set tot_vdesc=@tot_vdesc where id ='" + id_nfe.ToString() + "'",
                            new NpgsqlParameter("tot_vdesc", NpgsqlTypes.NpgsqlDbType.Numeric) { Value = c.tot_vdesc });
                    }
                }

                //Se não estiver na tela de recebimento, chama o pagamento na abertura
                await CarregaPagamentos();
            }
        }

        /// <summary>
        /// Transmission path used from "caixa" mode. It acts only while the payment panel is
        /// visible and no transmission is pending. A sale shows the progress bar and runs
        /// FINALIZAR_NFCe. Any exception from that is passed to email.EnviaErro and shown as a
        /// generic failure message. A crediário receipt is finished through FinalizaRecCrediario
        /// instead.
        /// </summary>
        private async void TranmiteNFCe()
        {
            if (TelaCobanca.IsVisible == true)
            {
                if (TRANSMITINDO == true)
                    return;

                if (RecebendoCrediario == false)
                {
                    try
                    {
                        await ProgresBar();
                        await FINALIZAR_NFCe(); //mostra a janela de OK, ou status do cupom.
                    }
                    catch (Exception ex)
                    {
                        email.EnviaErro("PDV - FINALIZAR_NFCe()", ex.ToString());
                        CarregaProgresBar.Visibility = Visibility.Hidden;
                        System.Windows.MessageBox.Show("Não foi possível finalizar a NFC-e.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    FinalizaRecCrediario();
                }
            }
        }

        /// <summary>
        /// Receipt-only finish with no NFC-e. It requires items or a crediário receipt, and at
        /// least one payment in ListPg. A crediário receipt is finished with FinalizaRecCrediario;
        /// a sale is printed with ImpimeCupomModoLite.
        /// </summary>
        private void RotinaRecibo()
        {
            if(GridProduto.Items.Count > 0 || RecebendoCrediario == true)
            {
                Atalhos.Visibility = Visibility.Hidden;
                if (ListPg == null || ListPg.Count == 0)
                {
                   
                    System.Windows.MessageBox.Show("Não foi informado pagamento para essa Nota!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    CarregaProgresBar.Visibility = Visibility.Hidden;
                }
                else
                {
                    if(RecebendoCrediario)
                    {
                        FinalizaRecCrediario();
                        return;
                    }

                    ImpimeCupomModoLite();
                }
                    
            }
           
        }

        /// <summary>
        /// Shortcut-key entry for payments: it handles each configured method whose tecla_atalho
        /// equals the pressed key. Method 0 opens the crediário search. Method 5 builds a crediário
        /// title. Any other method opens the payment dialog with a two-digit code, for example id 3
        /// becomes "03". Each break leaves the loop, so later methods sharing the key are skipped.
        /// </summary>
        private async void EscolheMedotoPagamento(string TeclaAtalho)
        {
            foreach (classPdvMetodo c in sDuplicata.ListMetodoPagPdv.Where(x => x.tecla_atalho.Equals(TeclaAtalho))) //
            {
                if (c.id_metodo == 00) //CREDIÁRIO - Id_metodo == 0
                    CarregaBuscaCrediario(); //MOSTRAR A JANELA PARA SELECIONAR O CREDIARIO
                else if (c.id_metodo == 5)//CREDIARIO - Id_metodo == 5
                {
                    if(RecebendoCrediario==false)
                    {
                        // Outside a crediário receipt, a payment needs at least one item on the
                        // ticket.
                        if (GridProduto.Items.Count == 0)
                        {
                            MessageBox.Show("Você não pode inserir um pagamento sem antes selecionar uma venda ou um crediário!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            break;
                        }
                    }
                    //FAZER O FIANANCEIRO DA CREDIARIO
                    await Crediario();
                }
                else
                {
                    if (RecebendoCrediario == false)
                    {
                        if (GridProduto.Items.Count == 0)
                        {
                            MessageBox.Show("Você não pode inserir um pagamento sem antes selecionar uma venda ou um crediário!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            break;
                        }
                    }
                    // A payment is treated as complete when change is positive or the paid amount
                    // equals the amount to pay. No further payment dialog is opened then.
                    if (Aux.ConverterParaDecimal(edtTroco.Text) > 0 || Aux.ConverterParaDecimal(edtValPago.Text) == Aux.ConverterParaDecimal(edtTotPagar.Text) && Aux.ConverterParaDecimal(edtValPago.Text) == Aux.ConverterParaDecimal(edtTotPagar.Text))
                    {
                        MessageBox.Show("Recebimento Finalizado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                    }

                    DialogoPagamento(c.id_metodo.ToString("00"), c.descricao); //ABRE A JANELA DE PARAMENTOS AVISTA.
                }
            }
        }

        /// <summary>
        /// Checks the PDV_DESCONTO permission before a discount. A null permission list allows it.
        /// Any matching entry with permissao false shows the authorization grid and blocks the
        /// discount. "T" opens the total-discount dialog; "P" unlocks and selects the item discount
        /// box.
        /// </summary>
        private void VerificaSePodeDarDesconto(string Onde)
        {
            bool TemPermicao = true;
            if(app.uPermissaoPDV != null)
            {
                TipoPermicao = "PDV_DESCONTO";
                foreach (PermissaoTelas c in app.uPermissaoPDV.Where(x => x.cod_tela.Equals(TipoPermicao)))
                {
                    if (c.permissao == false)
                    {
                        GridAutoPermi.Visibility = Visibility.Visible;
                        TemPermicao = false;
                    }
                }
            }

            if (TemPermicao == true && Onde.Equals("T"))
            {
                // A total discount is skipped when no product list is loaded, no crediário is
                // being received and the payment panel is showing.
                if (RecebendoCrediario == false && s_NFeProduto.ListProduto == null && TelaCobanca.IsVisible==true)
                    return;

                DialogoDesconto(); //Abre tela para passar o desconto no total
            }
            else if(TemPermicao==true && Onde.Equals("P"))
            {
                edtDescProd.IsReadOnly = false;
                edtDescProd.Focus();
                edtDescProd.SelectAll();
            }

            
        }

        /// <summary>
        /// Same permission pattern for PDV_EXCL_PROD. It returns false, and shows the authorization
        /// grid, when any matching entry denies permission. A null permission list returns true.
        /// </summary>
        private bool VerificaSePodeExcluirProduto()
        {
            bool result = true;

            if(app.uPermissaoPDV != null)
            {
                TipoPermicao = "PDV_EXCL_PROD";
                foreach (PermissaoTelas c in app.uPermissaoPDV.Where(x => x.cod_tela.Equals(TipoPermicao)))
                {
                    if (c.permissao == false)
                    {
                        GridAutoPermi.Visibility = Visibility.Visible;
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Offers the stored cashback amount. Yes opens the payment dialog with code "19" and the
        /// loyalty/cashback description; No does nothing.
        /// </summary>
        private void UsarCashBack()
        {
            var result = System.Windows.MessageBox.Show("Deseja usar o Cashback no valor de " + string.Format("{0:C2}", SharedVariables.apps.ValorCashBack) + "?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.No:
                    break;

                case MessageBoxResult.Yes:
                    DialogoPagamento("19", "Programa de fidelidade ou Cashback");
                    break;
            }
        }

        /// <summary>
        /// Builds a crediário title for the amount still missing. Each config entry with a positive
        /// prc_acrecimo_crediario adds a surcharge on the running amount. Example: 100.00 missing
        /// at 0.05 gives a surcharge of 5.00 and a title of 105.00. The title window is locked to
        /// method index 4 and to this NFC-e's number and series.
        /// </summary>
        private async Task<bool> Crediario()
        {
            Atalhos.Visibility = Visibility.Hidden;

            decimal ValorPagar = Aux.ConverterParaDecimal(edtFaltante.Text);

            foreach (classConfigSistema c in sConfig.ListConfig)
            {
                if (c.prc_acrecimo_crediario > 0)
                {
                    decimal Acrecimo = ValorPagar * c.prc_acrecimo_crediario;
                    edtAcrecimo.Text = string.Format("{0:C2}", Acrecimo);
                    ValorPagar = ValorPagar + Acrecimo;
                    await AdjPagamentos();
                    AllowUIToUpdate();
                }
            }

            cad_titulos _Titulos = new cad_titulos();
            _Titulos.Owner = this.Owner;
            
            // Method index and accounting account are fixed so the operator cannot change the
            // title type from the PDV.
            _Titulos.cbxMetodo.SelectedIndex = 4;
            _Titulos.cbxMetodo.IsEnabled = false;
            _Titulos.cbxContaContabil.IsEnabled = false;
            _Titulos.TelaChamado("NFCe");

            _Titulos.AddTitulo();
            _Titulos.ConfgIniNFCeCrediario(edtCpf.Text.Trim(),id_nfe, id_abertura_cx, idDoCaixa);
            _Titulos.edtNumTitulo.Text = id_nfe.ToString();
            _Titulos.edtNumNF.Text = id_nfe.ToString();
            _Titulos.edtNumSerieNF.Text = serie.ToString();
            _Titulos.edtNumTitulo.IsEnabled = false;
            _Titulos.edtNumNF.IsEnabled = false;
            _Titulos.Topmost = true;
            _Titulos.edtNumSerieNF.IsEnabled = false;
            _Titulos.edtValPago.Value = ValorPagar;
            // DestinatarioCNPJ is cleared before the dialog. After confirmation, the CPF box shows
            // whatever the title window stored there, and payments are reloaded to include the new
            // title.
            SharedVariables.apps.DestinatarioCNPJ = "";
            if (_Titulos.ShowDialog() == true)
            {
                await CarregaPagamentos();
                edtCpf.Text = SharedVariables.apps.DestinatarioCNPJ;
            }


            return true;

        }

  

        /// <summary>
        /// Loads payments and totals for the current NFC-e and shows the payment panel. A crediário
        /// receipt only recalculates with AdjPagamentos, because no payments are saved yet. It
        /// always returns true.
        /// </summary>
        private async Task<bool> CarregaPagamentos()
        {
            if(RecebendoCrediario == true)
            {
                //Caso esteja na tela de recebimento do crediário ele não precisa trazer pagamentos pq provavelmente não existe nenum pagamento
                AdjPagamentos();
                return true;
            }
            
            // The header for id_nfe supplies the saved discount and surcharge. Its payments
            // replace ListPg, which is cleared first so reloads do not duplicate entries. Titles
            // of type "REC" are then loaded for the same note, series and recipient.
            await sNfeCab.ListaNFeCab(StrCnn, "ID", id_nfe.ToString());
            foreach (classNFeCabecalho c in sNfeCab.ListNFeCab) //Atualiza o Pagamento de Acordo com os dados da NFce
            {
                edtDescTotal.Text = string.Format("{0:C2}", c.tot_vdesc);
                edtAcrecimo.Text = string.Format("{0:C2}", c.tot_voutros);
                await s_pdv.ListaPagamentosTela(SharedVariables.apps.StrConn, id_nfe); //Busco os pagamentos e jogo na ListView
                ListPg.Clear();
                foreach (Pagamentos p in s_pdv.ListPagamentos)
                    ListPg.Add(new Pagamentos(p.id_dup, p.ndup, p.metodpag_nfe, p.desc_metodo, p.Valor,p.data_vencimento,p.id_banco_contas));
                s_pdv.ListPagamentos.Clear();

                await sDuplicata.ListaCadTitulo(SharedVariables.apps.StrConn, id_nfe, 0, 0, 0, c.serie_nfce, c.id_destinatario, "REC");
            }

            GridPagamentos.ItemsSource = ListPg;
            TelaCobanca.Visibility = Visibility.Visible;
            decimal TotalProdutos = 0;
            if (s_NFeProduto.ListProduto != null)
                TotalProdutos = s_NFeProduto.ListProduto.Sum(x => x.valor_total); //Pego o Total dos Itens de PErtence assim que é mais facil pegar o valor total. não bater com o fisico

            // Amount to pay = item totals + surcharge − discount. Example: items 100.00, surcharge
            // 5.00, discount 10.00 give 95.00. edtTotalFinal shows the 100.00 item total, not the
            // net value.
            decimal TotalPagar = TotalProdutos + Aux.ConverterParaDecimal(edtAcrecimo.Text) - Aux.ConverterParaDecimal(edtDescTotal.Text);
            edtTotalFinal.Text = string.Format("{0:C2}", TotalProdutos);
            edtTotPagar.Text = string.Format("{0:C2}", TotalPagar);
            edtTroco.Text = string.Format("{0:C2}", 0);

            // With payments, the paid sum is shown and AdjPagamentos derives change and remaining
            // amount. Without payments, the whole amount to pay is remaining.
            if (ListPg.Count > 0)
            {
                decimal ValorPago = ListPg.Sum(x => x.Valor);
                edtValPago.Text = ValorPago.ToString("C2");
                await AdjPagamentos(); //Atualiza as caixas de texto do tocao e falta tem como base valor de pago (edtValPago)
            }
            else
            {
                edtValPago.Text = string.Format("{0:C2}", 0);
                edtFaltante.Text = string.Format("{0:C2}", TotalPagar);
            }

            return true;

        }

        /// <summary>
        /// Queues the progress bar to become visible on the application dispatcher at Send
        /// priority. BeginInvoke returns without waiting, so the await completes once the change is
        /// queued, not once it is drawn. FinalizarAcaoNoPDV calls AllowUIToUpdate right after to
        /// get it painted.
        /// </summary>
        private async Task<bool> ProgresBar()
        {
           
            await Task.Run(() =>
            {
                // Start a new thread and get back to GUI               
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
                {
                    // Bring Activity Ind to show on GUI                       
                    CarregaProgresBar.Visibility = Visibility.Visible;
                }));
            });

            return true;
        }

        /// <summary>
        /// Runs one parameterized command on a new connection that is disposed afterward.
        /// Exceptions from opening or executing reach the caller.
        /// </summary>
        private async Task ExecutaComando(string sql, params NpgsqlParameter[] parametros)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                await conn.OpenAsync();
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
                {
                    cmd.Parameters.AddRange(parametros);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// Pumps the current thread's dispatcher in a nested frame until a Render-priority callback
        /// ends it, so pending layout and render work is processed first. A synchronous
        /// Background-priority Invoke then waits for higher-priority work still queued. It must run
        /// on the UI thread, because it uses Dispatcher.CurrentDispatcher.
        /// </summary>
        private void AllowUIToUpdate()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new DispatcherOperationCallback(delegate (object parameter)
            {
                frame.Continue = false;
                return null;
            }), null);

            Dispatcher.PushFrame(frame);
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                                                  new Action(delegate { }));
        }

        /// <summary>
        /// Mouse counterpart of EscolheMedotoPagamento. The clicked ListViewItem's DataContext is
        /// the classPdvMetodo row, and it follows the same rules for methods 0, 5 and the rest. It
        /// returns instead of breaking out of a loop.
        /// </summary>
        private async void ItemDinheiro_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ListViewItem Dados = (ListViewItem)sender; //Identifica o Item que foi clicado
            classPdvMetodo item = Dados.DataContext as classPdvMetodo; //Identifica a linha correspondete ao item clicado

            if (item.id_metodo == 00) //CREDIÁRIO - Id_metodo == 0
                CarregaBuscaCrediario(); //MOSTRAR A JANELA PARA SELECIONAR O CREDIARIO
            else if (item.id_metodo == 5)//CREDIARIO - Id_metodo == 5
            {
                if (RecebendoCrediario == false)
                {
                    if (GridProduto.Items.Count == 0)
                    {
                        MessageBox.Show("Você não pode inserir um pagamento sem antes selecionar uma venda ou um crediário!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }

                //FAZER O FIANANCEIRO DA CREDIARIO
                await Crediario();
            } 
            else
            {
                if(RecebendoCrediario == false)
                {
                    if (GridProduto.Items.Count == 0)
                    {
                        MessageBox.Show("Você não pode inserir um pagamento sem antes selecionar uma venda ou um crediário!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }
                if (Aux.ConverterParaDecimal(edtTroco.Text) > 0 || Aux.ConverterParaDecimal(edtValPago.Text) == Aux.ConverterParaDecimal(edtTotPagar.Text))
                {
                    MessageBox.Show("Recebimento Finalizado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                DialogoPagamento(item.id_metodo.ToString("00"), item.descricao); //ABRE A JANELA DE PARAMENTOS AVISTA.
            }
        }


        #region --- Finalizar PDV 30 - Chamar da BD ---
        /// <summary>
        /// Issues the NFC-e and returns true when the flow reaches the end. A certificate path and
        /// password are required unless this is the "L" version or ModoLite. If they are missing,
        /// the certificate window opens, and cancelling it returns false. Payments are also
        /// required.
        /// </summary>
        private async Task<bool> FINALIZAR_NFCe()
        {
            //testa se tem certificado

            bool ModoIsso = false;
            if(SharedVariables.apps.TipoVersao.Equals("L") == false && ModoLite == false)
            {
                if (String.IsNullOrEmpty(SharedVariables.apps.CaminhoCertificado) || String.IsNullOrEmpty(SharedVariables.apps.SenhaCertificado))
                {
                    MessageBox.Show("Para usar essa função você precisa de um Certificado Digital instalado e configurado na sua maquina. Instale o certificado e configure ele no Falcon ERP.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    CertificadoDigital windows = new CertificadoDigital();
                    windows.Owner = this.Owner;
                    if (windows.ShowDialog() == true) ;
                    else
                    {
                        CarregaProgresBar.Visibility = Visibility.Hidden;
                        return false;
                    }

                }
            }
            //Se o Pagamento for nulo, Emitir msg de erro.
            if (ListPg == null || ListPg.Count == 0)
            {
                MessageBox.Show("Não foi informado pagamento para essa Nota!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                CarregaProgresBar.Visibility = Visibility.Hidden;
                return false;
            }

            await RecalculaTotais(); // Recalcula os Totais para emiti a NFCe.

            // An untouched CPF mask and a blank e-mail are stored as database NULL rather than as
            // text.
            object CPF = DBNull.Value;
            object Email = DBNull.Value;
            if (!edtCpf.Text.Equals("___.___.___-__"))
                CPF = edtCpf.Text.Trim();

            if (!edtEmail.Text.Trim().Equals(""))
                Email = edtEmail.Text.Trim();

            // Stamps the emission date, clears data_saida, marks the record as sale 'V', and saves
            // recipient CPF and e-mail on the header.
            await ExecutaComando("update nfe_cabecalho set data_emissao =" + Aux.FormatToDataSQL(data_emissao) + ", data_saida = null, dest_cnpj_cpf=@dest_cnpj_cpf, dest_email=@dest_email, pdv_tipo='V' where id ='" + id_nfe.ToString() + "'",
                new NpgsqlParameter("dest_cnpj_cpf", NpgsqlTypes.NpgsqlDbType.Text) { Value = CPF },
                new NpgsqlParameter("dest_email", NpgsqlTypes.NpgsqlDbType.Text) { Value = Email });
            // Items are renumbered from 1 in list order. Example: three products get num_item_nfe
            // 1, 2 and 3, whatever their earlier numbers.
            int num_item_nfe = 1;
            foreach (classNFeProduto c in s_NFeProduto.ListProduto)
            {
                await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_produtos set num_item_nfe='" + num_item_nfe.ToString() + "' where id = '" + c.id + "'");
                num_item_nfe++;
            }

            if (!await GeraArquivoXML()) //Cria o XML
            {
                return false;
            } // Cria o arquivo XML no computador do cliente.
            
            //Funcão responsavel pelo envio da nota para a Sefaz
            if(SharedVariables.apps.TipoVersao.Equals("L") == false && ModoLite == false)
            {
                //Não mostrar a tela de envio da NFC-e no Lite, pq ela não tem certificado, nem envia pra Sefaz então esse envio não é necessessario
                tx = new EnvioXML_NFCe();
                // On a failed transmission the errors are bound to myErros. The folder for each
                // header is rebuilt under the user's Documents directory from the CNPJ (slashes
                // turned into dashes), the year and a month folder such as "3 - MARÇO".
                if (await tx.TransmiteXML(SharedVariables.apps.StrConn, this.id_nfe, SharedVariables.apps.CaminhoCertificado, SharedVariables.apps.SenhaCertificado, PathMeusDocumentos) == false)
                {
                    myErros.ItemsSource = tx.Erros; //Se não tranmitiu, retorna com Erro
                    CarregaProgresBar.Visibility = Visibility.Hidden;
                    myErros.ItemsSource = tx.Erros; //Se não tranmitiu, retorna com Erro
                    CarregaProgresBar.Visibility = Visibility.Hidden;

                    //--- -Tratamento para erro 539 e 225 -- Nota ja emitida.
                    foreach (classNFeCabecalho n in sNfeCab.ListNFeCab) //Peguei esse parametro para movimentar o arquivo para pasta correta (na variavel PathMeusDocumentos
                    {
                        string Mes = n.data_emissao.Month.ToString() + " - " + System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(n.data_emissao.ToString("MMMM", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")));

                    
                        PathMeusDocumentos = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ZALLENIX\\" +SharedVariables.apps.myCNPJ.Replace("/","-")+"\\XML_NFC-e\\" + n.data_emissao.Year + "\\" + Mes.ToUpper() + "\\";
                       
                        foreach (classListaErroNFe c in tx.Erros)
                        {
                            // Rejection 539: the local XML (recipient name with & as E and / as -,
                            // plus the access key) is deleted. A new number and series are fetched
                            // and saved on the header, so a retry uses a fresh number. Errors
                            // while deleting are ignored.
                            if (c.desc_erro.Contains("539 - Rejeicao")) //Erro da nfe já emitida, para reemitir a nota primeiro apagar o xml na nova pasta
                            {
                                try
                                {
                                   
                                    if (Directory.Exists(PathMeusDocumentos))
                                    {
                                        string Arq = PathMeusDocumentos + n.dest_razao_social.Replace("&", "E").Replace("/", "-") + "\\" + n.chave_nfe + ".xml";
                                        if (System.IO.File.Exists(Arq))
                                        {
                                            System.IO.File.Delete(Arq);
                                        }
                                    }
                                   
                                }
                                catch (Exception ex) { }

                                await NovoNumeroNFCe();
                                n.num_nfce = this.nfce_num_seq; //novo número para pode emitir NFCe
                                n.serie_nfce = this.serie; //nova série 
                                await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set num_nfce= '" + this.nfce_num_seq.ToString() + "', serie_nfce='" + this.serie.ToString() + "' where id='" + n.id + "';");
                            }

                            // Rejection 225: the XML file is e-mailed as an attachment to a
                            // support address. Any failure while sending is ignored.
                            if(c.desc_erro.Contains("225 - Rejeicao"))
                            {
                                try
                                {
                                    string path = PathMeusDocumentos + n.dest_razao_social.Replace("&", "E").Replace("/", "-") + "\\" + n.chave_nfe + ".xml";
                                    email.paramentrosMail("SSL - Info XML", "erro@suporte-erp.example", "", "ERRO ENVIO NFE", "XML Com Problema");
                                    email.AddAnexoPath(path);
                                    email.EnviarEmail();
                                }
                                catch(Exception ex) { }
                                
                            }
                        }
                    }
                    //---- Fim - Tratamento para erro 539 e 225 -- Nota ja emitida.
                    CarregaProgresBar.Visibility = Visibility.Hidden;
                    return false; // caso não transmite arrisca o Código.
                }

                // After a successful transmission, TRANSMITINDO blocks any further finish attempt.
                // nfce_xml_indsinc is taken from the last config entry.
                TRANSMITINDO = true;
                int nfce_xml_indsinc = 0;
                foreach (classConfigSistema o in SharedList.appl.ListConfigSistema)
                    nfce_xml_indsinc = o.nfce_xml_indsinc;

                // A value of 0 hands completion to dispatcherTimer_Tick every 10 seconds. Any
                // other value calls FinalizaNFCe right away.
                if(nfce_xml_indsinc == 0)
                {
                    dispatcherTimer = new DispatcherTimer();
                    dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 10);
                    dispatcherTimer.Start();
                }
                else
                {
                    await FinalizaNFCe();
                    CarregaProgresBar.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // In lite mode nothing is sent to the Sefaz. The ticket is printed on the local
                // printer.
                ImpimeCupomModoLite(); //Imprimindo direto na Impressora Local
            }

            CarregaProgresBar.Visibility = Visibility.Hidden;



            return true;
        }

        #endregion
    }

}
