/*
 * Handles the payment side of the PDV window: recomputing totals and change, receiving instalment
 * credit (crediário), cancelling a payment and recording a new one. ListPg holds the payments
 * shown in GridPagamentos. InsertPagamento adds entries to it. ExcluirPagamento removes them and
 * then calls AdjPagamentos, which rebuilds the paid, to-pay, missing and change boxes and keeps
 * the change in the shared vTroco field. CarregaBuscaCrediario switches the screen into crediário
 * mode (RecebendoCrediario), which makes AdjPagamentos skip its database writes.
 * FinalizaRecCrediario then spreads the paid amount over the selected instalments and uses vTroco
 * to net the change out of the stored payment rows.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using EvreVik.Produtos;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Microsoft.Win32;
using Muxx.Lib.Services;
using Muxx.Lib.ValueObjects.Enums;
using Npgsql;
using Selects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Printing;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Interaction logic for PDV.xaml
    /// </summary>
    public partial class PDV : Window
    {
        /// <summary>
        /// Rebuilds the payment summary from the text boxes and ListPg and always returns true. The
        /// amount to pay is final total plus surcharge minus discount. Example: total 100.00,
        /// surcharge 10.00 and discount 5.00 give 105.00; payments of 120.00 then show 0.00 missing
        /// and 15.00 change.
        /// </summary>
        private async Task<bool> AdjPagamentos()
        {
            edtValPago.Text = ListPg.Sum(x => x.Valor).ToString("C2");

            decimal Acrecimo = Aux.ConverterParaDecimal(edtAcrecimo.Text);
            decimal Desconto = Aux.ConverterParaDecimal(edtDescTotal.Text);
            decimal ValorPagar = Aux.ConverterParaDecimal(edtTotalFinal.Text) + Acrecimo - Desconto;
            edtTotPagar.Text = string.Format("{0:C2}", ValorPagar);

            // The amount to pay is parsed back from the formatted text written just above, so it
            // carries the currency rounding of that format.
            decimal valorFinal = Aux.ConverterParaDecimal(edtTotPagar.Text);
            decimal valorPago = ListPg.Sum(x => x.Valor);
            // The change is reset on every call, so it never keeps a value from an earlier payment
            // list.
            vTroco = 0;

            if (valorFinal > valorPago)
            {
                edtFaltante.Text = string.Format("{0:C2}", (valorFinal - ListPg.Sum(x => x.Valor)));

                // In this branch the payments are below the amount due, so the difference is
                // negative and the clamp leaves the change at zero.
                vTroco = ListPg.Sum(x => x.Valor) - valorFinal;
                if (vTroco < 0)
                    vTroco = 0;
            }
            else if ((valorPago > valorFinal) || (valorPago == valorFinal))
            {
                edtFaltante.Text = string.Format("{0:C2}", 0);
                vTroco = ListPg.Sum(x => x.Valor) - valorFinal;
            }
            edtTroco.Text = string.Format("{0:C2}", vTroco);

            // Outside crediário mode and with an invoice header loaded, the change, discount and
            // surcharge are saved on the header of id_nfe. The decimal separator is turned into a
            // dot for the SQL text.
            if ((sNfeCab.ListNFeCab != null) && (!RecebendoCrediario))
            {
                await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set vtroco ='" + Aux.ReplaceVirgula(vTroco.ToString()) + "', tot_vdesc='" + Desconto.ToString().Replace(",", ".") + "', tot_voutros='" + Aux.ReplaceVirgula(Acrecimo.ToString()) + "' where id ='" + id_nfe.ToString() + "'");
                // Only the newest REC duplicate of the invoice is touched, and only if its method
                // is not '05'. Both vdup and vpago become the received amount minus the change.
                await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set vdup = (pdv_vlr_recebido - " + Aux.ReplaceVirgula(vTroco.ToString()) + "), vpago=(pdv_vlr_recebido - " + Aux.ReplaceVirgula(vTroco.ToString()) + ") where metodpag_nfe != '05' and id = (select Max(id) from nfe_duplicata where id_nf ='" + id_nfe.ToString() + "' and tipo_titulo = 'REC');");

                // Keeps the in-memory header rows equal to what was just written.
                foreach (var c in sNfeCab.ListNFeCab)
                {
                    c.vtroco = vTroco;
                    c.tot_vdesc = Desconto;
                    c.tot_voutros = Acrecimo;
                }
            }

            // The surcharge is split evenly over the product rows. Example: 9.00 over 3 products
            // stores 3.00 on each. With no surcharge every row is set to 0. An empty product list
            // runs no iterations, so frac is never used as a divisor.
            if ((s_NFeProduto.ListProduto != null) && (!RecebendoCrediario))
            {
                int frac = s_NFeProduto.ListProduto.Count();
                foreach (var c in s_NFeProduto.ListProduto)
                {
                    if (Acrecimo > 0)
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_produtos set voutro ='" + Aux.ReplaceVirgula((Acrecimo / frac).ToString()) + "' where id ='" + c.id.ToString() + "';");
                    else
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_produtos set voutro ='0' where id ='" + c.id.ToString() + "';");
                }
            }
            return true;
        }

        /// <summary>
        /// The state is cleared before the search dialog opens, so a cancelled search leaves the
        /// screen empty and out of crediário mode. The dialog shares this window's owner.
        /// </summary>
        private async void CarregaBuscaCrediario()
        {
            decimal ValorReceber = 0;
            decimal vlrJuros = 0;
            decimal prc_multa_atraso = 0;
            decimal prc_juro_atraso = 0;
            decimal vlrAcrecimo = 0;

            RecebendoCrediario = false;
            LimpaCampos();
            var windows = new BuscaCrediario
            {
                Owner = Owner
            };

            if (windows.ShowDialog() == true)
            {
                // A fresh payment list is bound to the grid, so payments from a sale never mix
                // with the instalment receipt.
                ListPg = new ObservableCollection<Pagamentos>();
                GridPagamentos.ItemsSource = ListPg;
                RecebendoCrediario = true;
                TelaCobanca.Visibility = Visibility.Visible;

                // Sums what is due over the chosen instalments. Each one past its due date also
                // adds a fine and daily interest to the surcharge box.
                foreach (var c in SharedList.appl.ListCrediarioReceber)
                {
                    if (DateTime.Now.Date > c.data_vencimento.Date)
                    {
                        // If several config rows exist, the last one supplies the rates.
                        foreach (var cf in sConfig.ListConfig)
                        {
                            prc_multa_atraso = cf.prc_multa_atraso;
                            prc_juro_atraso = cf.prc_juro_atraso;
                        }

                        // The rates are used as fractions of the instalment. Example: instalment
                        // 100.00, fine rate 0.02, interest rate 0.001 and 10 days late give a fine
                        // of 2.00 and interest of 1.00, so 3.00 is added. The fine variable is
                        // reloaded from config on each overdue instalment before it is turned into
                        // an amount.
                        TimeSpan diff = DateTime.Now.Date.Subtract(c.data_vencimento.Date);
                        int DiasAtrazo = diff.Days;
                        prc_multa_atraso = prc_multa_atraso * c.valor_receber;
                        if (prc_juro_atraso > 0)
                            vlrJuros = DiasAtrazo * prc_juro_atraso * c.valor_receber;

                        // The fine and interest of every overdue instalment are summed into this
                        // field.
                        vlrAcrecimo += vlrJuros + prc_multa_atraso;
                        edtAcrecimo.Text = string.Format("{0:C2}", vlrAcrecimo);
                    }
                    ValorReceber += c.valor_receber;
                }
                // All three boxes start at the plain sum due. AdjPagamentos then adds the
                // surcharge to the amount to pay, and crediário mode keeps it away from the
                // invoice tables.
                edtTotalFinal.Text = string.Format(cultura, "{0:C2}", ValorReceber);
                edtTotPagar.Text = string.Format(cultura, "{0:C2}", ValorReceber);
                edtFaltante.Text = string.Format(cultura, "{0:C2}", ValorReceber);
                await AdjPagamentos();
            }
        }

        /// <summary>
        /// Needs at least one payment in ListPg. The amount given to the instalments is paid minus
        /// change, and with more than one instalment the discount and surcharge are split evenly
        /// between them.
        /// </summary>
        private async void FinalizaRecCrediario()
        {
            if ((ListPg == null) || (ListPg.Count == 0))
            {
                MessageBox.Show("Não foi informado pagamento para essa Nota!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                CarregaProgresBar.Visibility = Visibility.Collapsed;
                return;
            }

            using (var Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();
                int id_dup = 0;

                int qtd_parcelas = SharedList.appl.ListCrediarioReceber.Count();
                decimal bkpValorPagar = Aux.ConverterParaDecimal(edtValPago.Text) - Aux.ConverterParaDecimal(edtTroco.Text);
                decimal valorPagamento = bkpValorPagar;
                decimal ValorDesconto = Aux.ConverterParaDecimal(edtDescTotal.Text);
                decimal Acrecimo = Aux.ConverterParaDecimal(edtAcrecimo.Text);
                if (qtd_parcelas > 1)
                {
                    ValorDesconto = ValorDesconto / qtd_parcelas;
                    Acrecimo = Acrecimo / qtd_parcelas;
                }
                // Instalments are settled in list order. Each one fully covered is marked paid
                // ('T') with vpago equal to vdup plus its surcharge share minus its discount
                // share. The first one not covered receives the remaining amount added to vpago
                // and is marked 'F'. After that the remainder is zero, so later instalments only
                // get their discount and surcharge written, with 0 added. Example: two instalments
                // of 50.00 and 70.00 paid gives the first 50.00 ('T') and the second 20.00 ('F').
                foreach (var c in SharedList.appl.ListCrediarioReceber)
                {
                    // After the loop id_dup and id_nfe hold the last instalment's values. Every
                    // pdv_rec_crediario row below and the receipt printing use them.
                    id_dup = c.id;
                    id_nfe = c.id_nfe;
                    if ((c.valor_receber + Acrecimo - ValorDesconto) <= valorPagamento)
                    {
                        decimal ValorPG = c.valor_receber + Acrecimo - ValorDesconto;
                        valorPagamento -= ValorPG;
                        bkpValorPagar = valorPagamento;
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set vpago= ((vdup + '" + Aux.ConverterDecimalString(Acrecimo) + "') - '" + Aux.ConverterDecimalString(ValorDesconto) + "'), desconto='" + Aux.ConverterDecimalString(ValorDesconto) + "', juros='" + Aux.ConverterDecimalString(Acrecimo) + "', pago='T' where id='" + c.id.ToString() + "';");
                        c.valor_pago = ValorPG;
                    }
                    else
                    {
                        // bkpValorPagar holds the remainder before this subtraction, so the reset
                        // restores that remainder whenever the instalment costs more than is left.
                        valorPagamento -= ((c.valor_receber + Acrecimo) - ValorDesconto);
                        if (valorPagamento < bkpValorPagar)
                            valorPagamento = bkpValorPagar;
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set vpago= (vpago + '" + Aux.ConverterDecimalString(valorPagamento) + "'), desconto='" + Aux.ConverterDecimalString(ValorDesconto) + "', juros='" + Aux.ConverterDecimalString(Acrecimo) + "', pago='F' where id='" + c.id.ToString() + "';");
                        c.valor_pago = valorPagamento;
                        valorPagamento = 0;
                        bkpValorPagar = 0;
                    }
                }

                // One parameterised row per payment method is written to the crediário receipt
                // table.
                const string INSERT = "insert into pdv_rec_crediario (id_dup, metodopag, valor, id_abertura_cx, id_user) values (@id_dup, @metodopag, @valor, @id_abertura_cx, @id_user)";

                // Change is taken out of the first cash ("01") payment so the stored rows add up to
                // what was kept. Example: cash 100.00, change 20.00 stores 80.00. With no cash but
                // a "02" payment, a negative cash row carries the change instead.
                if (vTroco > 0)
                {
                    bool TemDinheiro = false;
                    foreach (var c in ListPg)
                    {
                        // Only the first cash payment is reduced, even when several cash entries
                        // exist.
                        if (c.metodpag_nfe.Equals("01") && !TemDinheiro)
                        {
                            c.Valor -= vTroco;
                            TemDinheiro = true;
                        }
                    }
                    if (!TemDinheiro)
                    {
                        // If there is neither a cash payment nor a "02" payment, no row carries
                        // the change.
                        if (ListPg.Where(x => x.metodpag_nfe.Equals("02")).Count() > 0)
                        {
                            ListPg.Add(new Pagamentos(0, "", "01", "Dinheiro", ((vTroco) * -1), DateTime.Now.Date, 0));
                        }
                    }
                }
                // Each payment gets its own command on the shared connection. An insert error is
                // reported, and mailed as well unless MessagemErrosPostgres handles it. The method
                // then returns before the receipt prompt and before the screen is cleared.
                foreach (var c in ListPg)
                {
                    using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.Clear();
                        pgCom.Parameters.AddWithValue("id_dup", id_dup);
                        pgCom.Parameters.AddWithValue("metodopag", c.metodpag_nfe);
                        pgCom.Parameters.AddWithValue("valor", c.Valor);
                        pgCom.Parameters.AddWithValue("id_abertura_cx", id_abertura_cx);
                        pgCom.Parameters.AddWithValue("id_user", SharedVariables.apps.id_user_pdv);

                        try
                        {
                            pgCom.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            if (!Aux.MessagemErrosPostgres(ex.ToString()))
                            {
                                email.EnviaErro("FinalizaRecCrediario", ex.ToString());
                                MessageBox.Show(ex.ToString());
                            }
                            return;
                        }
                    }
                }

                // On Yes, the printer choice is checked first. Then the receipt for id_nfe and the
                // instalment booklet go to the printer whose id matches id_impressora.
                MessageBoxResult result = MessageBox.Show("Deseja imprimir Um recibo de pagamento?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        {
                            VerificaSeTemMaisDeUmaImpressora();


                            var Imp = new ClassImprimeComprovante();
                            foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                            {
                                Imp.Comprovante(id_nfe.ToString(), c.nome_impressora, c.tipo_papel, c.id);

                                ImprimeCarneCrediario(c.nome_impressora, c.tipo_papel, c.id);
                            }
                            break;
                        }
                }
                // The screen is cleared after both answers, but not when an insert failed.
                LimpaCampos();
            }
        }

        private void mnExcluirPagamento_Click(object sender, RoutedEventArgs e)
        {
            ExcluirPagamento();
        }

        /// <summary>
        /// Needs a Pagamentos row selected in the grid and a Yes to the confirmation.
        /// </summary>
        private async void ExcluirPagamento()
        {

            if (!(GridPagamentos.SelectedItem is Pagamentos selected)) return;

            MessageBoxResult result = MessageBox.Show("Deseja cancelar esse pagamento? \r\n\r\n" + selected.metodpag_nfe + " - " + selected.desc_metodo, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    {

                        // With TEF enabled the card transaction is cancelled first. tpamb 1
                        // selects REDE and any other value selects DEMO. The amount is sent as
                        // digits only, so a value printed as 12,50 becomes 1250. Method 03 is sent
                        // as credit and 04 as debit paid in one go.
                        if (TefHabilitado)
                        {
                            if (tpamb == 1)
                                SharedVariables.apps.TEF_OPERACAO = REDE;
                            else
                                SharedVariables.apps.TEF_OPERACAO = DEMO;

                            SharedVariables.apps.TEF_VALOR = selected.Valor.ToString().Replace("R$", "").Replace(",", "").Replace(".", "").Trim();
                            if (selected.metodpag_nfe.Equals("03"))
                            {
                                SharedVariables.apps.TEF_TIPO_DE_CARTAO = CREDITO;
                            }
                            if (selected.metodpag_nfe.Equals("04"))
                            {
                                SharedVariables.apps.TEF_TIPO_DE_CARTAO = DEBITO;
                                SharedVariables.apps.TEF_TIPO_FINANCIAMENTO = A_VISTA;
                            }

                            // The reference for the cancellation is the PWINFO_AUTLOCREF value
                            // stored with the original sale's TEF returns. Without it, or if the
                            // cancellation transaction fails, nothing in the database is changed.
                            await sDadosTef.BuscaRetornosTef(SharedVariables.apps.StrConn, id_nfe, selected.id_dup, "VENDA");
                            foreach (var r in sDadosTef.ListRetsTef)
                            {
                                if (r.descricao.Equals("PWINFO_AUTLOCREF")) SharedVariables.apps.TEF_REF = r.valor;
                            }
                            if (String.IsNullOrEmpty(SharedVariables.apps.TEF_REF))
                            {
                                MessageBox.Show("Não foi localizado o pagamento TEF dessa nota!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }

                            if (!await sCTef.NewTransacExecute(PWOPER.ADMIN, "CANCELAMENTO", id_nfe, selected.id_dup))
                                return;

                        }
                        // Crediário receipt rows of the duplicate are always deleted. The TEF
                        // returns are then read again, for non-TEF payments too, to choose between
                        // deleting the duplicate and marking it cancelled.
                        await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pdv_rec_crediario where id_dup='" + selected.id_dup.ToString() + "';");
                        await sDadosTef.BuscaRetornosTef(SharedVariables.apps.StrConn, id_nfe, selected.id_dup, "VENDA");
                        string sqlDlete = "delete from nfe_duplicata where id='" + selected.id_dup.ToString() + "';";
                        // A payment with TEF returns is kept and marked cancelled, together with
                        // its TEF log rows, instead of being deleted.
                        if (sDadosTef.ListRetsTef.Count > 0)//Pagamento de TEF
                        {
                            await Update.ExcSql(SharedVariables.apps.StrConn, "update pdv_tef_logs set cancelado = true where id_nfe='" + id_nfe.ToString() + "' and id_duplicata='" + selected.id_dup.ToString() + "'");
                            sqlDlete = "update nfe_duplicata set cancelado = true where id='" + selected.id_dup.ToString() + "';";
                        }

                        // The steps below run only when the delete or update succeeded.
                        if (await Update.ExcSql(SharedVariables.apps.StrConn, sqlDlete))
                        {
                            // The cashback value is returned to the balance of each loaded
                            // header's recipient, truncated to two decimals.
                            if (selected.metodpag_nfe.Equals("19"))//Cashback
                                foreach (var n in sNfeCab.ListNFeCab)
                                    await Update.ExcSql(SharedVariables.apps.StrConn, "update clifor set valor_cashback= valor_cashback + '" + Aux.TruncarDStr(selected.Valor, 2) + "' where id_clifor='" + n.id_destinatario.ToString() + "';");

                            // For card payments, the card-fee PAG titles of the same method on
                            // this invoice are removed too.
                            if ((selected.metodpag_nfe.Equals("03")) || (selected.metodpag_nfe.Equals("04"))) //Apagando cartão no qual foi cobrado a taxa do cartão         
                                await Update.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_duplicata where id_nf='" + id_nfe.ToString() + "' and metodpag_nfe='" + selected.metodpag_nfe + "' and tipo_titulo = 'PAG';");


                            // The row leaves the grid only after the database change, and the
                            // totals are recomputed from the shorter list.
                            ListPg.Remove(selected);
                            GridPagamentos.Items.Refresh();
                            await AdjPagamentos();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Records one payment title and returns its id. The web version posts JSON built by
        /// CriaJSonPagamento; otherwise a row is inserted into nfe_duplicata. A REC call also adds
        /// the title to sDuplicata.ListCadTitulo and the payment to ListPg, taking the value from
        /// DialogValor. A PAG call (card fee) returns 0 right after the insert and adds nothing to
        /// the lists. An insert error returns 0.
        /// </summary>
        private async Task<int> InsertPagamento(string metodpag, string desc_metodo, decimal vdup, string tipo_titulo = "REC", string cod_banco = "")
        {
            int id_dup = 0;
            int indpag = -1;
            string ndup = "";

            indpag = sDuplicata.indpag(metodpag);
            if (SharedVariables.apps.VersaoWeb)
            {
                id_dup = await wPDV.InsertPagamento(CriaJSonPagamento(metodpag, desc_metodo, indpag));
            }
            else
            {
                using (var Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();

                    string INSERT = "insert into nfe_duplicata (id_nf, id_clifor, ndup, data_lancamento, dvenc, id_conta_contabil, vdup, pdv_vlr_recebido, num_nfe, num_serie_nf, obs, tipo_titulo, metodpag, cod_banco, id_carteira, id_prazo, metodpag_nfe, id_abertura_cx, indpag, id_caixa, id_banco_contas, chave_pix, id_bandeira_cartao, taxa_cartao, vpago ) values (@id_nf, @id_clifor, @ndup, '" + DateTime.Now.ToShortDateString().Replace("/", ".") + "', @dvenc, @id_conta_contabil, @vdup, @pdv_vlr_recebido, " + nfce_num_seq.ToString() + "," + serie.ToString() + ", @obs, @tipo_titulo, @metodpag, @cod_banco, @id_carteira, @id_prazo, @metodpag_nfe, @id_abertura_cx, @indpag, @id_caixa, @id_banco_contas, @chave_pix, @id_bandeira_cartao, @taxa_cartao, @vpago ) returning id";
                    using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.Clear();
                        // The duplicate number is the invoice sequence plus the current payment
                        // count. Example: sequence 1234 with two payments already listed gives
                        // "1234-2".
                        ndup = nfce_num_seq.ToString() + "-" + ListPg.Count.ToString();
                        pgCom.Parameters.AddWithValue("id_nf", id_nfe);
                        // The client id is fixed by title type and does not come from the invoice.
                        pgCom.Parameters.AddWithValue("id_clifor", (tipo_titulo.Equals("REC") ? -10 : -1));
                        pgCom.Parameters.AddWithValue("ndup", ndup);
                        // REC titles get ledger account 171 and an empty vpago. Other titles look
                        // up the account by code for methods 03 and 04, otherwise use 0, and are
                        // stored as already paid.
                        if (tipo_titulo.Equals("REC"))
                        {
                            pgCom.Parameters.AddWithValue("id_conta_contabil", 171);
                            pgCom.Parameters.AddWithValue("vpago", DBNull.Value);
                        }
                        else
                        {
                            int id_conta = 0;
                            if (metodpag.Equals("03")) id_conta = await sContaContabil.BuscaIdContaContabil(SharedVariables.apps.StrConn, "3.2.03.05");
                            if (metodpag.Equals("04")) id_conta = await sContaContabil.BuscaIdContaContabil(SharedVariables.apps.StrConn, "3.2.03.04");
                            pgCom.Parameters.AddWithValue("id_conta_contabil", id_conta);
                            pgCom.Parameters.AddWithValue("vpago", vdup);
                        }
                        pgCom.Parameters.AddWithValue("vdup", vdup);
                        pgCom.Parameters.AddWithValue("pdv_vlr_recebido", vdup);
                        if (tipo_titulo.Equals("REC"))
                            pgCom.Parameters.AddWithValue("obs", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("obs", "TAXA COBRADA NO CARTÃO DE " + (metodpag.Equals("04") ? "DÉBITO" : "CRÉDITO"));

                        pgCom.Parameters.AddWithValue("tipo_titulo", tipo_titulo);
                        pgCom.Parameters.AddWithValue("dvenc", data_emissao);
                        pgCom.Parameters.AddWithValue("metodpag", DBNull.Value);
                        if (String.IsNullOrEmpty(cod_banco))
                            pgCom.Parameters.AddWithValue("cod_banco", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("cod_banco", cod_banco);
                        pgCom.Parameters.AddWithValue("id_carteira", DBNull.Value);
                        pgCom.Parameters.AddWithValue("id_prazo", DBNull.Value);
                        pgCom.Parameters.AddWithValue("metodpag_nfe", metodpag);
                        pgCom.Parameters.AddWithValue("id_abertura_cx", id_abertura_cx);
                        pgCom.Parameters.AddWithValue("indpag", indpag);
                        pgCom.Parameters.AddWithValue("id_caixa", idDoCaixa);
                        // The bank account and the pix key are stored only for method 17, and only
                        // when they are set.
                        if ((SharedVariables.apps.id_banco_contas == 0) || (!metodpag.Equals("17")))
                            pgCom.Parameters.AddWithValue("id_banco_contas", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("id_banco_contas", SharedVariables.apps.id_banco_contas);
                        if ((string.IsNullOrEmpty(ChavePix)) || (!metodpag.Equals("17")))
                            pgCom.Parameters.AddWithValue("chave_pix", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("chave_pix", ChavePix);
                        if (SharedVariables.apps.id_bandeira == 0)
                            pgCom.Parameters.AddWithValue("id_bandeira_cartao", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("id_bandeira_cartao", SharedVariables.apps.id_bandeira);

                        pgCom.Parameters.AddWithValue("taxa_cartao", SharedVariables.apps.taxa_cartao);

                        try
                        {
                            // ExecuteScalar returns the id produced by the insert's returning
                            // clause.
                            object idInserido = pgCom.ExecuteScalar();
                            // PAG titles return here while id_dup is still 0, so they never reach
                            // the in-memory lists.
                            if (tipo_titulo.Equals("PAG"))
                            {
                                return id_dup;
                            }
                            // The new id is the one returned by the insert itself.
                            id_dup = Convert.ToInt32(idInserido);
                        }
                        catch (Exception ex)
                        {
                            if (!Aux.MessagemErrosPostgres(ex.ToString()))
                            {
                                email.EnviaErro("InsertPagamento", ex.ToString());
                                MessageBox.Show(ex.ToString());
                            }
                            return 0;
                        }
                    }
                }
            }
            // Reached by web REC inserts and by successful local REC inserts. The title list is
            // created on first use.
            if (sDuplicata.ListCadTitulo == null)
                sDuplicata.ListCadTitulo = new ObservableCollection<classCadastroTitulo>();

            sDuplicata.ListCadTitulo.Add(new classCadastroTitulo(id_dup, -10, id_nfe, nfce_num_seq, serie, ndup, data_emissao, data_emissao, SharedVariables.apps.DialogValor, "REC", 171, "", false, 0, "", 0, 0, metodpag, indpag, false, 0, 0, 0, 0, ""));
            // The grid row takes its value from DialogValor, not from vdup.
            ListPg.Add(new Pagamentos(id_dup, ndup, metodpag, desc_metodo, SharedVariables.apps.DialogValor, DateTime.Now.Date, SharedVariables.apps.id_banco_contas));
            GridPagamentos.Items.Refresh();
            return id_dup;

        }

        /// <summary>
        /// Builds a one-element JSON array by string concatenation. Every value is sent as a
        /// string, and empty fields are sent as the text "null". Only vdup has its comma turned
        /// into a dot. Any exception is shown and an empty string is returned.
        /// </summary>
        private string CriaJSonPagamento(string metodpag, string desc_metodo, int indpag)
        {
            try
            {
                string ndup = nfce_num_seq.ToString() + "-" + ListPg.Count.ToString();
                // vdup and pdv_vlr_recebido both come from DialogValor.
                return "[{\"id_nf\":\"" + id_nfe.ToString() + "\",\"num_nfe\":\"" + nfce_num_seq.ToString() + "\",\"num_serie_nf\":\"" + serie.ToString() + "\",\"ndup\":\"" + ndup + "\",\"data_lancamento\":\"" + DateTime.Now.ToShortDateString().Replace(" / ", ".") + "\",\"id_conta_contabil\":\"" + 172.ToString() + "\",\"vdup\":\"" + SharedVariables.apps.DialogValor.ToString().Replace(",", ".") + "\",\"pdv_vlr_recebido\":\"" + SharedVariables.apps.DialogValor.ToString() + "\",\"obs\":\"null\",\"tipo_titulo\":\"REC\",\"dvenc\":\"" + data_emissao.ToString() + "\",\"metodpag\":\"null\",\"cod_banco\":\"null\",\"id_carteira\":\"null\",\"id_prazo\":\"null\",\"metodpag_nfe\":\"" + metodpag + "\",\"id_abertura_cx\":\"" + id_abertura_cx.ToString() + "\",\"indpag\":\"" + indpag.ToString() + "\",\"id_caixa\":\"" + idDoCaixa.ToString() + "\"}]";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "SSL - Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return "";
        }

    }
}
