/*
 * Handles the PDV window's item-entry fields (barcode, quantity, unit price and item discount) and
 * the closing of a sale in lite mode. A barcode typed or scanned and confirmed with Enter is
 * looked up and added through AddProduto or InsertPodutoNFE. The quantity, price and discount
 * fields filter keystrokes, redirect a long numeric entry to the barcode field as a scan, and on
 * losing focus validate with ValidaCamposInicial, apply wholesale tiers or discount limits to the
 * grid's selected row, then recompute with CalcTotalItem or RecalculaTotais. ImpimeCupomModoLite
 * finalises the note: it marks the header, posts stock exits, cashback and reservation release,
 * optionally emails, prints the receipt and crediário carnê, then clears the form. The printer id
 * in SharedVariables.apps.id_impressora is set by VerificaSeTemMaisDeUmaImpressora and read by
 * every printing loop, so that check must run before the printer filter.
 */
using BarcodeLib;
using FastReport;
using EvreVik.Enumeradores;
using EvreVik.PDV_Telas.ClassesAux;
using EvreVik.ViewModel;
using Selects;
using SharedVariables;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvreVik.PDV_Telas
{
    public partial class PDV : Window
    {
        /// <summary>
        /// Async void, so callers cannot await it. The normal path ends by hiding the progress bar
        /// and clearing TRANSMITINDO. The early return for an unpaid balance hides only the
        /// progress bar.
        /// </summary>
        private async void ImpimeCupomModoLite()
        {
            bool TempPagamentoCrediario = false;
            // A payment whose metodpag_nfe is "05" is treated as crediário.
            if(ListPg.Where(x => x.metodpag_nfe.Equals("05")).Count() > 0) TempPagamentoCrediario = true;
            // An open balance blocks closing unless crediário is among the payments. For example,
            // 15,00 still owed with only cash shows the message and stops, while with a "05"
            // payment the remainder may stay open.
            if(Aux.ConverterParaDecimal(edtFaltante.Text) > 0 && TempPagamentoCrediario == false)
            {
                MessageBox.Show("Essa nota ainda tem pagamento faltante! O Cliente ainda tem de pagar " + edtFaltante.Text, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                CarregaProgresBar.Visibility = Visibility.Hidden;
                return;
            }

            // Reloads the header rows for id_nfe into sNfeCab.ListNFeCab. If no row matches, the
            // loop body never runs, but the trade-in posting and flag reset after it still do.
            await sNfeCab.ListaNFeCab(StrCnn, "ID", id_nfe.ToString());//BUSCA OS DADOS
            foreach (var xItem in sNfeCab.ListNFeCab)
            {

                // The in-memory row is updated as well as the database, so a bound list shows the
                // finished status and icon.
                xItem.status = "T";

                xItem.img = "/Icons;component/Imagens_16x16/nfe_16x16.png";
                NomeFantasia.Text = NomeFantasia.Text.Replace(" - Orçamento", "");

                // Persists the status and clears nprot. The id is concatenated into the SQL text.
                await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set status='T', nprot=null where id='" + xItem.id + "';");


                try
                {
                    // Builds the path of a previously written XML, replacing "/" in the recipient
                    // name so it forms one folder. For example, "A/B Ltda" becomes folder "A-B
                    // Ltda". Any IO error is swallowed, so a locked file does not stop the sale
                    // from closing.
                    string Caminho = PathMeusDocumentos + xItem.dest_razao_social.Replace("/", "-") + "\\" + xItem.chave_nfe + ".xml";
                    if(File.Exists(Caminho))
                    {
                        File.Delete(Caminho);
                    }
                }
                catch (Exception)
                {
                }



                // Uses the item list already held in s_NFeProduto, which nothing here reloads.
                // Only rows with id_tipo_servico 0 move stock.
                foreach (var c in s_NFeProduto.ListProduto.Where(x => x.id_tipo_servico == 0))//FAZ A BAIXA DOS PRODUTOS
                {
                    if (c.controlar_estoque)
                    {
                        // Posts an exit ("S") for the sold quantity, referenced to the item's
                        // id_nfe. It is skipped for products without stock control.
                        await movEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", c.id_prod, c.qtd, 4, "ID NFe " + c.id_nfe + " MOVIMENTACAO DE ESTOQUE", SharedVariables.apps.id_user_pdv, "NFE", c.id_nfe);
                    }
                    
                    // For bars and restaurants, components are also deducted through
                    // MoveEstoqueComposicao, whatever the parent's controlar_estoque is.
                    if (TipoComercio == (int)ClassEnum.tipo_comercio.Bares_Restaurante_Lanchonete) await MoveEstoqueComposicao(c.id_prod);

                    // The traceability deduction runs for every goods item, with or without stock
                    // control.
                    await rast.BaixaProdRastro(SharedVariables.apps.StrConn, c.id_prod, c.qtd);
                    
                }

                // Cashback is keyed by the recipient's CNPJ/CPF and the note total.
                await SalvaValorCashback(xItem.dest_cnpj_cpf, xItem.tot_vnf);


                

                // Zeroes this note's reserved quantity, since the real exits have now been posted.
                await Update.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = '0' where id_nfe ='" + xItem.id + "'");

                // The condition reads the email textbox, but the address passed on is dest_email
                // from the header. The dialog's result is not used.
                if (!edtEmail.Text.Trim().Equals(""))//ENVIA O EMAIL
                {
                    string EmailDestinatario = xItem.dest_email;
                    var envio_email = new EmailEnvio() { Owner = this.Owner };
                    await envio_email.PassaIdOrdem(xItem.id_destinatario, xItem.id, EmailDestinatario, "NFe");

                    if (envio_email.ShowDialog() == true)
                    {

                    }
                }

                var Imp = new classeImprimeRecibo();

                // opcao_impresao_cupom picks the receipt policy: 0 no print, 1 print, 2 ask below
                // a value threshold, 3 always ask.
                switch (opcao_impresao_cupom)
                {
                    case 0: //NÃO IMPRIME

                        break;

                    case 1: //PERGUNTA SE DESEJA IMPRIMIR

                        // Case 1 shows no Yes/No prompt. The only dialog possible is the printer
                        // choice when more than one "CX" printer exists.
                        VerificaSeTemMaisDeUmaImpressora();

                        // Prints once per listed printer whose id equals id_impressora. If the
                        // check left it at 0 or at an id not in the list, nothing prints.
                        foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                        {
                            Imp.CupomFiscal(id_nfe.ToString(), c.nome_impressora, c.tipo_papel, c.id, true);
                        }
                        

                        break;

                    case 2: //COBRA PELO VALOR QUE FOI SETADO

                        // Totals at or below vrl_minimo_opcao_cupom ask first, and larger ones
                        // print straight away. With a minimum of 50, a total of 30 asks and a
                        // total of 80 prints.
                        if (xItem.tot_vnf <= vrl_minimo_opcao_cupom)
                        {
                            MessageBoxResult result = MessageBox.Show("Deseja Imprimir o Cupom?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

                            switch (result)
                            {
                                case MessageBoxResult.Yes:

                                    VerificaSeTemMaisDeUmaImpressora();
                                    
                                    foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                                    {
                                        Imp.CupomFiscal(id_nfe.ToString(), c.nome_impressora, c.tipo_papel, c.id, true);
                                    }


                                    break;
                                case MessageBoxResult.No:

                                    break;
                            }
                        }
                        else
                        {
                            VerificaSeTemMaisDeUmaImpressora();
                            foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                            {
                                Imp.CupomFiscal(id_nfe.ToString(), c.nome_impressora, c.tipo_papel, c.id, true);
                            }
                        }

                        break;
                    case 3://PERGUNTAR E SE CLICAR EM SIM IMPRIMIR

                        MessageBoxResult result1 = MessageBox.Show("Deseja Imprimir o Cupom?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);


                        switch (result1)
                        {
                            case MessageBoxResult.Yes:

                                VerificaSeTemMaisDeUmaImpressora();
                                foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                                {
                                    Imp.CupomFiscal(id_nfe.ToString(), c.nome_impressora, c.tipo_papel, c.id, true);
                                }

                                break;
                            case MessageBoxResult.No:

                                break;
                        }
                        break;
                }

                // The crediário carnê prints regardless of the receipt policy. Here the printer
                // check runs only when no printer id is set yet, while the receipt branches always
                // run it.
                if (ListPg.Where(x => x.metodpag_nfe.Equals("05")).Count() > 0)
                {

                    if (SharedVariables.apps.id_impressora == 0) VerificaSeTemMaisDeUmaImpressora();

                    foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                    {
                        ImprimeCarneCrediario(c.nome_impressora, c.tipo_papel, c.id);
                    }
                    
                }

                // The billing screen is hidden unless pdv_modo is "caixa". LimpaCampos then resets
                // the fields for the next sale.
                if(!pdv_modo.Equals("caixa")) TelaCobanca.Visibility = Visibility.Hidden;
                LimpaCampos();
            }

            // Merchandise returned in exchange is posted as stock entries ("E") once, after the
            // note loop.
            if(app.ListAuxTrocaMerc != null && app.ListAuxTrocaMerc.Count > 0)
            {
                foreach(var p in app.ListAuxTrocaMerc)
                    await movEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", p.id_prod, p.qtd, p.ax_padrao, "TROCA DE MERCADORIA VENDA Nº " + p.num_nfce + ", ENTRADA NO ESTOQUE", SharedVariables.apps.id_user_pdv, "NFE", p.id_nfe);

                // The list is cleared so the same returns are not posted again with the next sale.
                app.ListAuxTrocaMerc.Clear();
            }
            
            CarregaProgresBar.Visibility = Visibility.Hidden;

            TRANSMITINDO = false;
        }

        /// <summary>
        /// Loads the product structure of id_prod_pai and posts an exit for each stock-controlled
        /// component. Each uses the component's own qtd and ax_padrao as returned by
        /// ListaEstrutura, referenced to the current id_nfe field.
        /// </summary>
        private async Task MoveEstoqueComposicao(int id_prod_pai)
        {
            await sN1.ListaEstrutura(SharedVariables.apps.StrConn, id_prod_pai.ToString(), "IDs");
            foreach (var c in sN1.ListEstrutura)
            {
                if (c.controlar_estoque)
                    await movEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", c.id_prod, c.qtd, c.ax_padrao, "ID NFe " + id_nfe + " MOVIMENTACAO DE ESTOQUE", SharedVariables.apps.id_user_pdv, "NFE", id_nfe);
            }

        }

        /// <summary>
        /// Sets SharedVariables.apps.id_impressora from the printers whose local_impressora is
        /// "CX". With more than one, the EscolhaDeImpressora dialog is opened for idDoCaixa.
        /// </summary>
        private void VerificaSeTemMaisDeUmaImpressora()
        {
            if(sImpressora.ListImpressoras.Where(x => x.local_impressora.Equals("CX")).Count() > 1)
            {
                var msg = new EscolhaDeImpressora(idDoCaixa,"CX" ) { Owner = this.Owner };
                // Only an explicit false result resets the id to 0. A null result from ShowDialog
                // leaves it as it was.
                if (msg.ShowDialog() == false) { SharedVariables.apps.id_impressora = 0; }
            }
            else
            {
                // With exactly one printer its id is taken. With none the loop does nothing and
                // the previous id remains.
                foreach (var i in sImpressora.ListImpressoras.Where(x => x.local_impressora.Equals("CX")))
                {
                    SharedVariables.apps.id_impressora = i.id;
                }
            }
        }

        private void edtBarra_TextChanged(object sender, TextChangedEventArgs e) { }
        /// <summary>
        /// Enter triggers a barcode lookup, M opens the side menu, and Tab moves to quantity.
        /// Digits, numpad digits, period and backspace pass through; every other key is swallowed,
        /// so letters never reach the barcode field.
        /// </summary>
        private async void edtBarra_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                // Any exception in this block, including a non-numeric or empty code, returns
                // silently without moving focus or clearing BuscaPorCodigoBarra.
                try {

                    // The parse is used only as a check that the text is numeric; its result is
                    // discarded.
                    Convert.ToInt64(edtBarra.Text.Trim());
                    
                    // BuscaPorCodigoBarra stays true while AddProduto or InsertPodutoNFE runs, and
                    // is reset only on the success path.
                    BuscaPorCodigoBarra = true;

                    app.Produto = await s_prod.ListaProduto(SharedVariables.apps.StrConn, edtBarra.Text.Trim(), "BARRA", 0, false);

                    // Exactly one match adds the product directly. No match, several matches or a
                    // null result go to InsertPodutoNFE.
                    if(app.Produto != null && app.Produto.Count == 1)
                    {
                        await AddProduto(false);
                    }
                    else
                    {
                        await InsertPodutoNFE();
                    }

                }
                catch (Exception) { return; }

                edtQtd.Focus();
                BuscaPorCodigoBarra = false;
                return;
            }
            else if(e.Key == Key.M)
            {
                e.Handled = true;
                MenuLateral();
                return;
            }
            else if(e.Key == Key.Return && edtBarra.Text.Trim().Equals(""))
            {
                await InsertPodutoNFE();
                return;
            }
            else if (e.Key == Key.Tab)
            {
                e.Handled = true;
                edtQtd.Focus();
                return;
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) { e.Handled = false; return; } // numpad
            else if (e.Key >= Key.D0 && e.Key <= Key.D9) { e.Handled = false; return; }// numeric key
            else if (e.Key == Key.OemPeriod || e.Key == Key.Back) { e.Handled = false; return; }
            else
                e.Handled = true;
        }

        /// <summary>
        /// Any key held with Shift is swallowed, including Shift+Tab. Digits, numpad digits, the
        /// numpad decimal key, comma and backspace are allowed, and all other keys are blocked.
        /// </summary>
        private void edtQtd_KeyDown(object sender, KeyEventArgs e)
        {
            if((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                e.Handled = true;
                edtBarra.SelectAll();
                edtBarra.Focus();
            }
            else if(e.Key == Key.Tab )
            {
                e.Handled = true;
                // Tab skips to the discount field when the unit price is read-only.
                if(edtValor.IsReadOnly == false)
                {
                    edtValor.SelectAll();
                    edtValor.Focus();
                }
                else
                {
                    edtDescProd.SelectAll();
                    edtDescProd.Focus();
                }
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 || e.Key == Key.Decimal) { e.Handled = false; return; } // numpad
            else if (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key == Key.OemComma) { e.Handled = false; return; }// numeric key
            else if (e.Key == Key.Back) { e.Handled = false; return; }
            else
                e.Handled = true;
        }

        private void edtQtd_GotFocus(object sender, RoutedEventArgs e)
        {
            // Remembers the quantity on entry so edtQtd_PreviewKeyDown can restore it if a barcode
            // is scanned into this field.
            QtdInicial = Aux.ConverterParaDecimal(edtQtd.Text);
            (sender as TextBox).SelectAll();
        }

        private async void edtQtd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                e.Handled = true;

                // More than 7 characters is taken as a barcode, not a quantity. "7891234567890"
                // (13 characters) is a barcode, while "12,5" (4) stays a quantity.
                if(edtQtd.Text.Length > 7)//VERIFICA SE TEM UM CODIGO DE BARRAS NESSA CELULA.
                {
                    edtBarra.Text = edtQtd.Text;
                    // Restores the saved quantity, formatted with CasasDecimais places. For
                    // example, 3 builds "{0:N3}".
                    edtQtd.Text = string.Format(cultura, "{0:N" + CasasDecimais.ToString() + "}", QtdInicial);
                    edtBarra.Focus();

                    // Uses BuscaProdCodBarra here rather than the "BARRA" list search used in the
                    // barcode field. A null result adds nothing.
                    app.Produto = await s_prod.BuscaProdCodBarra(SharedVariables.apps.StrConn, edtBarra.Text.Trim());
                    if (app.Produto != null)
                    {
                        await AddProduto(false);//ADDIONA NOVO ITEM
                    }
                }
                else
                {
                    edtBarra.SelectAll();
                    edtBarra.Focus();
                }
            }
        }

        /// <summary>
        /// Selecting everything on click lets the next keystroke replace the whole value.
        /// </summary>
        private void edtQtd_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            edtQtd.SelectAll();
            edtQtd.Focus();
        }

        private async void edtQtd_LostFocus(object sender, RoutedEventArgs e)
        {
            

            // Invalid input aborts before any recalculation. A zero quantity is rejected there
            // unless RecebendoCrediario is set.
            if (!ValidaCamposInicial()) return;

            Decimal Qtd = Aux.ConverterParaDecimal(edtQtd.Text);
            Decimal Preco = Aux.ConverterParaDecimal(edtValor.Text);

            // ExcluirPoduto runs for a non-positive quantity, yet the method continues to
            // recalculate afterwards.
            if (Qtd <= 0) { ExcluirPoduto(); }

            var item = GridProduto.SelectedItem as classNFeProduto;
            if (item == null) return;

            // For wholesale products, the first tier in ListProdDescQtd that is in date and whose
            // qtd is reached sets prc_desconto. The list order decides which tier wins, and if
            // none matches the row's discount is left unchanged.
            if (item.desc_por_atacado == true)
            {
                await sProduto.BuscaDescontoPorQuantidade(SharedVariables.apps.StrConn, item.id_prod, "DESC");

                foreach (var c in sProduto.ListProdDescQtd)
                {
                    // Today is taken at midnight, so a tier whose data_ini has a time later that
                    // day is not active on its first day. The end date is inclusive.
                    DateTime Hoje = DateTime.Now.Date;
                    var dat1 = DateTime.Compare(Hoje, c.data_ini);
                    var dat2 = DateTime.Compare(Hoje, c.data_fim);

                    if (dat1 >= 0 && dat2 <= 0)
                    {
                        if (Qtd >= c.qtd)
                        {
                            item.prc_desconto = c.prc_desconto;
                            break;
                        }
                    }
                }
            }
            await CalcTotalItem();//CALCULA TOTAIS DO ITEM
        }
        
        private async void edtValor_LostFocus(object sender, RoutedEventArgs e)
        {
            // A read-only price field is never reformatted or written back.
            if (edtValor.IsReadOnly == false)
            {
                var item = GridProduto.SelectedItem as classNFeProduto;
                if (item == null) return;

                if (!ValidaCamposInicial()) return;

                // Normalises the text to currency in cultura and mirrors it into edtValUnit. The
                // row's val_unit is then parsed from that formatted text.
                edtValor.Text = string.Format(cultura, "{0:C2}", Aux.ConverterParaDecimal(edtValor.Text));
                edtValUnit.Text = edtValor.Text;

                item.val_unit = Aux.ConverterParaDecimal(edtValor.Text);
                await CalcTotalItem();//CALCULA TOTAIS DO ITEM
            }
        }

        /// <summary>
        /// Rejects more than one comma in price, quantity or discount, checked in that order so
        /// only one message appears. Periods are not counted. Zero price or zero quantity is also
        /// rejected unless RecebendoCrediario is set.
        /// </summary>
        private bool ValidaCamposInicial()
        {
            int CountVirgula2 = 0;
            CountVirgula2 = edtValor.Text.Count(f => (f == ','));
            if (CountVirgula2 > 1) { MessageBox.Show("O valor informado: " + edtValor.Text + " não é um número válido!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information); return false; }
            CountVirgula2 = edtQtd.Text.Count(f => (f == ','));
            if (CountVirgula2 > 1) { MessageBox.Show("A quantidade informada: " + edtQtd.Text + " não é um número válido!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information); return false; }
            CountVirgula2 = edtDescProd.Text.Count(f => (f == ','));
            if (CountVirgula2 > 1) { MessageBox.Show("O desconto informado: " + edtDescProd.Text + " não é um número válido!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information); return false; }

            if (Aux.ConverterParaDecimal(edtValor.Text) == decimal.Zero && RecebendoCrediario == false)
            {
                MessageBox.Show("O valor Informado do produto não pode ser zero!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            else if (Aux.ConverterParaDecimal(edtQtd.Text) == decimal.Zero && RecebendoCrediario == false)
            {
                MessageBox.Show("A quantidade Informada do produto não pode ser zero!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }


            return true;
        }

        /// <summary>
        /// When pdv_recalcula_peso is on and Enter is pressed on a "KG" item, the typed value is
        /// read as the amount charged. The catalogue price is restored and the weight derived from
        /// it. e.Handled is not set, so edtValor_KeyDown also receives the key.
        /// </summary>
        private async void edtValor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var item = GridProduto.SelectedItem as classNFeProduto;
            if (item == null) return;

            if (pdv_recalcula_peso)
            {
                if ((e.Key == Key.Enter || e.Key == Key.Return) && item.unid.Equals("KG"))
                {
                    await sProduto.ListaProduto(SharedVariables.apps.StrConn, item.id_prod.ToString(), "ID", 0, false);
                    foreach (var c in sProduto.ListProduto)
                    {
                        decimal ValorCobrado = Aux.ConverterParaDecimal(edtValor.Text);

                        edtValor.Text = string.Format(cultura, "{0:C2}", c.valor_venda);
                        // Weight is truncated to 4 decimals. For example, 10,00 charged at 29,90
                        // per kg gives 0,334448…, stored as 0,3344. A valor_venda of zero makes
                        // this decimal division throw.
                        decimal Peso = Aux.Truncar(ValorCobrado / c.valor_venda, 4);
                        edtQtd.Text = string.Format(cultura, "{0:N4}", Peso);

                        decimal ValorCalculado = Peso * c.valor_venda;

                        // Only when the recomputed line value exceeds the amount charged is the
                        // difference written as a discount.
                        if (ValorCalculado > ValorCobrado) edtDescProd.Text = string.Format(cultura, "{0:C2}", (ValorCalculado - ValorCobrado));


                    }
                }
            }
        }

        /// <summary>
        /// Has the same key filter as quantity. Enter returns to the barcode field and Tab moves to
        /// the discount field.
        /// </summary>
        private void edtValor_KeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                e.Handled = true;
                edtBarra.SelectAll();
                edtBarra.Focus();
            }
            else if (e.Key == Key.Tab)
            {
                e.Handled = true;
                edtDescProd.SelectAll();
                edtDescProd.Focus();
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 || e.Key == Key.Decimal) { e.Handled = false; return; } // numpad
            else if (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key == Key.OemComma) { e.Handled = false; return; }// numeric key
            else if (e.Key == Key.Back) { e.Handled = false; return; }
            else
                e.Handled = true;
        }

       
        private void edtValor_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            edtValor.SelectAll();
            edtValor.Focus();
        }

        /// <summary>
        /// Enter either treats the discount text as a barcode or recomputes the discount, then
        /// returns focus to the barcode field. Tab just returns to the barcode field.
        /// </summary>
        private async void edtDescProd_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                e.Handled = true;
                    // Text with no "." or "," and more than 7 characters once "R$" is stripped is
                    // a scan. For example, "7891234567890" is a scan and "R$ 5,00" is a discount.
                    // The discount is reset to zero before the lookup.
                    if(edtDescProd.Text.Contains(".") == false && edtDescProd.Text.Contains(",") == false)
                    {

                        if (edtDescProd.Text.Replace("R$", "").Trim().Length > 7)//VERIFICA SE TEM UM CODIGO DE BARRAS NESSA CELULA.
                        {
                            edtBarra.Text = edtDescProd.Text;
                            edtDescProd.Text = string.Format(cultura, "{0:C2}", 0);
                            edtBarra.SelectAll();
                            edtBarra.Focus();

                            app.Produto = await s_prod.BuscaProdCodBarra(SharedVariables.apps.StrConn, edtBarra.Text.Trim());
                            if (app.Produto != null)
                            {
                                await AddProduto(false);//ADDIONA NOVO ITEM
                            }
                            return;
                        }
                        else
                        {
                            CalculaNovoValorDesc();
                        }

                    }
                    else
                    {
                        CalculaNovoValorDesc();
                    }

                edtBarra.SelectAll();
                edtBarra.Focus();
                return;
            }
            else if(e.Key == Key.Tab)
            {
                e.Handled = true;
                edtBarra.SelectAll();
                edtBarra.Focus();
                return;
            }

        }

        /// <summary>
        /// With a promotional percentage on the row, the old percentage cancels out, so the new
        /// prc_desconto is the discount divided by qty × price. For example, discount 10 on 2 × 50
        /// gives 0,1. A zero quantity or price makes sd zero and the division throw. Without a
        /// promotion, only the per-item limit is checked.
        /// </summary>
        private void CalculaNovoValorDesc()
        {
            var item = GridProduto.SelectedItem as classNFeProduto;
            if (item == null) return;

            if (item.prc_desconto > 0)
            {
                decimal sd = (Aux.ConverterParaDecimal(edtQtd.Text) * Aux.ConverterParaDecimal(edtValor.Text)) * item.prc_desconto;
                item.prc_desconto = ((Aux.ConverterParaDecimal(edtDescProd.Text) * (item.prc_desconto)) / sd);
            }
            else
            {
                VerificaDescontoMaximoPorItem();
            }
        }

        /// <summary>
        /// Returns false and resets the discount text to zero when the limit is exceeded, so
        /// callers need not clear it. A zero quantity or price makes the first division throw.
        /// </summary>
        private bool VerificaDescontoMaximoPorItem()
        {
            // sd is the discount as a percentage of the line total, qty × price. With qty 2,
            // price 200, max_desc_venda 10 and discount 25, sd is 6.25, so it is accepted; the
            // limit in the message is 40.
            decimal sd = (Aux.ConverterParaDecimal(edtDescProd.Text) * 100) / (Aux.ConverterParaDecimal(edtQtd.Text) * Aux.ConverterParaDecimal(edtValor.Text));
            decimal x = ((Aux.ConverterParaDecimal(edtQtd.Text) * Aux.ConverterParaDecimal(edtValor.Text)) * (max_desc_venda / 100));

            // The comparison is strict, so a discount exactly at max_desc_venda percent is
            // accepted.
            if (sd > max_desc_venda)
            {
                MessageBox.Show("O valor de desconto aplicado é maior que o permitido! O desconto máximo para essa vende é de " + string.Format(cultura, "{0:C2}", x), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information); ;
                edtDescProd.Text = string.Format(cultura, "{0:C2}", 0);
                return false;
            }
            return true;
        }

        private async void edtDescProd_LostFocus(object sender, RoutedEventArgs e)
        {
            var item = GridProduto.SelectedItem as classNFeProduto;
            if (item == null) return;

            if (!ValidaCamposInicial()) return;

            // Applies the PDV_DESCONTO permission by making the field read-only. This happens
            // after the current value was typed, and that value is still processed below.
            if (app.uPermissaoPDV != null)
            {
                TipoPermicao = "PDV_DESCONTO";
                foreach (var c in app.uPermissaoPDV.Where(x => x.cod_tela.Equals(TipoPermicao)))
                {//VERIFICA SE A GERENTE E AS TELAS DE ACESSO DOS CAMPOS
                    if (c.permissao == false) edtDescProd.IsReadOnly = true; else edtDescProd.IsReadOnly = false;
                }
            }

            decimal Desconto = Aux.ConverterParaDecimal(edtDescProd.Text);
            // A discount above qty × price shows a message and stops with the text left as typed.
            // For example, 120 on 2 × 50 is refused.
            if (Desconto > (Aux.ConverterParaDecimal(edtQtd.Text) * Aux.ConverterParaDecimal(edtValor.Text)))
            {
                MessageBox.Show("O valor do desconto " + string.Format("{0:C2}", Desconto) + " não pode ser maior que o valor total do item!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (VerificaDescontoMaximoPorItem() == false) return;

            // Empty text becomes a zero currency value before the promotion check.
            if (edtDescProd.Text.Trim().Equals("")) edtDescProd.Text = string.Format("{0:C2}", 0);

            // Clearing the discount on a row that carries a promotional percentage asks whether to
            // delete the promotion.
            if (item.prc_desconto > 0 && Aux.ConverterParaDecimal(edtDescProd.Text) == 0)
            {
                MessageBoxResult result = MessageBox.Show("Deseja apagar o Desconto Promocional para este Produto? \r\n\r\n" + item.codigo_prod + " - " + item.descricao, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

                switch (result)
                {
                    case MessageBoxResult.Yes:

                        // The row's prc_desconto is zeroed in memory only if the database update
                        // reports success.
                        if (await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_produtos set prc_desconto ='0' where id ='" + item.id + "';"))
                        {
                            item.prc_desconto = 0;
                        }

                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }

            edtDescProd.Text = string.Format("{0:C2}", Aux.ConverterParaDecimal(edtDescProd.Text), CultureInfo.InvariantCulture);

            // Mirrors the item discount into edtDeconto before the note totals are recomputed.
            edtDeconto.Text = edtDescProd.Text;

            await RecalculaTotais();
        }

        /// <summary>
        /// Shift blocks all keys. Enter and Tab move to the barcode field without marking the key
        /// handled. Otherwise only digits, numpad digits, the decimal key, comma and backspace
        /// pass.
        /// </summary>
        private void edtDescProd_KeyDown(object sender, KeyEventArgs e)
        {
            if((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                e.Handled = false;
                edtBarra.SelectAll();
                edtBarra.Focus();
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 || e.Key == Key.Decimal) { e.Handled = false; return; } // numpad
            else if (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key == Key.OemComma) { e.Handled = false; return; }// numeric key
            else if (e.Key == Key.Back) { e.Handled = false; return; }
            else
                e.Handled = true;
        }
    }
}
