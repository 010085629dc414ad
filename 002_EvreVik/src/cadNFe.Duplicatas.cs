/*
 * Drives the installment (duplicata) part of the NF-e window and the controls around it. It finds
 * the customer's representative, totals invoice items for some CFOPs, and splits the invoice value
 * over the stored installments, writing each value back with SQL updates. It opens the title
 * editor from the installment grid and keeps transport fields in step with the chosen carrier and
 * freight type. It also prepares the e-mail dialog and sets context-menu items from the selected
 * invoice header's status. Most handlers read the header selected in GridNFe and the rows in
 * s_Duplicata.ListDuplicataNFe, and they share form fields such as id_nfe, StrConn, Habilit and
 * imgAddTitulo.Tag.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using MessageBox = System.Windows.MessageBox;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para cadNFe.xaml
    /// </summary>
    public partial class cadNFe : System.Windows.Window
    {
        /// <summary>
        /// Returns the representative id for the customer id_destinatario, or 0. It also fills the
        /// representative name and commission boxes on success, or clears them and the header's
        /// values when an entry has no representative.
        /// </summary>
        private async Task<int> BuscaIdRepresentante()
        {
            object item = GridNFe.SelectedItem;
            ViewModel.classNFeCabecalho cab = item as ViewModel.classNFeCabecalho;
            // Without a selected header, 0 is returned before any query runs.
            if (cab == null) return 0;

            // Loads the customer rows by ID into s_clifor.ListClifor. Each returned row is visited
            // in turn until one has a representative.
            await s_clifor.ListaClifor(StrConn, tipo_cadastro, "ID", id_destinatario.ToString());
            foreach (ViewModel.classListClifor itemClifor in s_clifor.ListClifor)
            {
                // The form field is overwritten before the check, so on every path out of the loop
                // it holds the last visited row's value (0 when no row had a representative).
                id_representante=itemClifor.id_representante;
                if (itemClifor.id_representante> 0)
                {
                    await s_Repre.RepresentanteDoCliente(SharedVariables.apps.StrConn, itemClifor.id_clifor.ToString(), itemClifor.id_representante.ToString());
                    if (s_Repre.ListRepresentanteDoCliente != null)
                    {
                        // If several representative rows come back, the boxes end with the last
                        // row's name and commission.
                        foreach (ViewModel.classRepresentanteDoCliente itemRep in s_Repre.ListRepresentanteDoCliente)
                        {
                            edtRepresentante.Text = itemRep.razaosocial;
                            edtComissao.Text = itemRep.comissao.ToString();
                        }
                    }
                    // Returns on the first customer row with a positive representative id, without
                    // visiting later rows.
                    return id_representante;
                }
                else
                {
                    // The loop goes on after this branch, so a later row that has a representative
                    // can still be returned, and the message repeats for each row without one.
                    MessageBox.Show("Você não tem um representante cadastrado para esse cliente. Cadastre e tente novamente!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    cab.comissao = 0;
                    cab.id_representante = 0;
                    id_representante = 0;
                    edtRepresentante.Text = "";
                    edtComissao.Text = "0";
                }
            }
            // Reached when the customer list is empty or no row had a representative.
            return 0;
        }

        /// <summary>
        /// Sums valor_total plus vicmsst over s_NfeProduto.ListProduto, leaving out items whose
        /// cfop_nfe is one of the six codes listed. Example: an item of 100 with 10 ST under CFOP
        /// 5101 and an item of 50 under 5902 give 110. An empty list gives 0.
        /// </summary>
        private decimal BuscaValorTotalTitulos()
        {
            decimal ValorFatura = 0;
            foreach (ViewModel.classNFeProduto item in s_NfeProduto.ListProduto)
            {
                if (item.cfop_nfe != 5902 &&
                   item.cfop_nfe != 6902 &&
                   item.cfop_nfe != 5925 &&
                   item.cfop_nfe != 6925 &&
                   item.cfop_nfe != 5916 &&
                   item.cfop_nfe != 6916)
                {
                    ValorFatura = ValorFatura + (item.valor_total + item.vicmsst);
                }
            }
            return ValorFatura;
        }

        /// <summary>
        /// Spreads the invoice amount evenly over the installments and stores each value in
        /// nfe_duplicata. The rounding remainder goes on the first installment. If the first
        /// installment's id_prazoPag matches no payment term, QtdParcela stays 0: a message is
        /// shown, nothing is changed and false is returned.
        /// </summary>
        private async Task<bool> ReCALCULAR_Titulo()
        {
            int dias = 0;
            int id_prazo = 0;
            int QtdParcela = 0;
            
            DateTime datapagar = DateTime.Today;
            global::ViewModel.ClassUpdate up = new global::ViewModel.ClassUpdate();

            // Selecting index 0 makes the first installment the one whose id_prazoPag picks the
            // payment term.
            if (GridTitulo.ItemsSource != null) GridTitulo.SelectedIndex = 0;
            object item = GridTitulo.SelectedItem;
            ViewModel.ClassDuplicataNFe dup = item as ViewModel.ClassDuplicataNFe;
            // With no installment row there is nothing to recalculate, so false is returned
            // without a message.
            if (dup == null) return false;

            //Buscando dados do prazo para descobrir os dias entre as parcelas
            foreach (ViewModel.classPrazoPagamento item1 in s_Prazo.ListPrazo)
            {
                if (item1 != null)
                {
                    if (dup.id_prazoPag == item1.id)
                    {
                        // For the "A ESCOLHER" term, or id -2, the day count comes from the row's
                        // own dates. Example: launched on the 1st with dvenc on the 31st gives 30
                        // days.
                        if (item1.desc_prazo.Equals("A ESCOLHER") || item1.id == -2)
                        {
                            DateTime DataEmisao = dup.data_lancamento.Date;
                            TimeSpan valor = dup.dvenc.Subtract(DataEmisao);
                            dias = valor.Days;
                        }
                        else
                        {
                            dias = item1.dias_entre_parc;
                        }

                        id_prazo = item1.id;
                        // The divisor comes from the term's qtd_parcela, while the loop below
                        // writes the resulting value into every row of ListDuplicataNFe. Any
                        // mismatch between the two counts ends up in the first-row correction.
                        QtdParcela = item1.qtd_parcela;
                        if (item1.desc_prazo.Contains("/"))
                        {
                            string Prazo = Aux.FormataPrazoPagamento(item1.desc_prazo.ToUpper());
                            string[] diasPrazo = Prazo.Split('/');
                        }
                        break;
                    }
                }
            }

            // A matching term whose qtd_parcela is 0 also lands here, which keeps the division
            // below from dividing by zero.
            if (QtdParcela == 0)
            {
                MessageBox.Show("O prazo de pagamento do Título não foi encontrado. As duplicatas não foram recalculadas!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            //Recalcular o valor do título conforme valor da fatura.
            decimal ValorDeProduto = Aux.ConverterParaDecimal(edtValLiq.Text);
            // By default the total to split is the net value typed in edtValLiq.
            decimal ValorFatura = ValorDeProduto;
            string CFOP = edtCFOPCod.Text.Trim();
            // For these four header CFOP codes, the total is instead rebuilt from the product
            // items through BuscaValorTotalTitulos.
            if (CFOP.Equals("5124") || CFOP.Equals("5125") || CFOP.Equals("6124") || CFOP.Equals("6125"))
            {
                ValorDeProduto = BuscaValorTotalTitulos();
                ValorFatura = ValorDeProduto;
            }
            // Example: 100.00 over 3 installments gives 33.333..., which the next line reduces to
            // 33.33 by formatting to two decimals and parsing back.
            decimal vParcela = ValorFatura / QtdParcela;
            vParcela = decimal.Parse(string.Format("{0:0.00}", vParcela));
            // Each row gets the same value both in memory and in nfe_duplicata by its id. The
            // updates are awaited one after another.
            foreach (ViewModel.ClassDuplicataNFe itemDup in s_Duplicata.ListDuplicataNFe)
            {
                itemDup.vdup = vParcela;
                // ReplaceVirgula is applied to the decimal text before it goes into the SQL text.
                string SQL = "update nfe_duplicata set vdup ='" + Aux.ReplaceVirgula(vParcela.ToString()) + "' where id ='" + itemDup.id.ToString() + "';";
                await up.ExcSql(SharedVariables.apps.StrConn, SQL);
            }
            //Descobrir o valor Teorico do Somatorio dos Titulos.
            decimal Soma = s_Duplicata.ListDuplicataNFe.Sum(x => x.vdup);

            // Example: 3 × 33.33 = 99.99 is under 100.00, so 0.01 is added to the first row,
            // making it 33.34. For 200.00, 3 × 66.67 = 200.01, so 0.01 is taken off and the first
            // row becomes 66.66.
            if (ValorFatura != Soma)
            {
                int id = 0;
                decimal NovoValor = 0;
                //se Valor final nao bate com soma do titulo
                if (ValorFatura > Soma)
                {
                    //descobrir a diferença do Valor da Soma com o valor final
                    NovoValor = Math.Round(ValorFatura - Soma, 2);
                    //Jogar a diferença na primeira parcela
                    foreach (ViewModel.ClassDuplicataNFe itemDup in s_Duplicata.ListDuplicataNFe)
                    {
                        // The loop stops after the first row. NovoValor becomes that row's new
                        // value, which is what the update below stores.
                        NovoValor = NovoValor + itemDup.vdup;
                        itemDup.vdup = NovoValor;
                        id = itemDup.id;
                        break;
                    }
                }
                if (ValorFatura < Soma)
                {
                    //descobrir a diferença do Valor da Soma com o valor final
                    NovoValor = Math.Round(Soma - ValorFatura, 2);
                    //Jogar a diferença na primeira parcela
                    foreach (ViewModel.ClassDuplicataNFe itemDup in s_Duplicata.ListDuplicataNFe)
                    {
                        // Here the rounded difference is subtracted from the first row's value
                        // instead of added.
                        NovoValor = itemDup.vdup - NovoValor;
                        itemDup.vdup = NovoValor;
                        id = itemDup.id;
                        break;
                    }
                }

                // Only the first row is updated again. The other rows keep the evenly split value
                // written above.
                string SQL = "update nfe_duplicata set vdup ='" + Aux.ReplaceVirgula(NovoValor.ToString()) + "' where id ='" + id.ToString() + "'";
                await up.ExcSql(SharedVariables.apps.StrConn, SQL);
            }
            // Refresh is needed so the grid shows the vdup values changed in memory.
            GridTitulo.Items.Refresh();

            return true;
        }

        /// <summary>
        /// The menu is suppressed by default and only allowed when a title row is selected and
        /// editing is enabled (Habilit).
        /// </summary>
        private void GridTitulo_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
            if (GridTitulo.SelectedIndex == -1 || !Habilit)
            {
            }
            else
            {
                gridMenuDuplicata.Visibility = Visibility.Visible;
                e.Handled = false;
            }
        }

        /// <summary>
        /// After a Yes, deletes the bank movements tied to each installment and then all
        /// installments of this NF-e for the row's customer. It then reloads the grid and resets
        /// the add button's text and tag.
        /// </summary>
        private async void mnExcluirDup_Click(object sender, RoutedEventArgs e)
        {
            object itemD = GridTitulo.SelectedItem;
            ViewModel.ClassDuplicataNFe d = itemD as ViewModel.ClassDuplicataNFe;
            if (d == null) return;

            object itemCa = GridNFe.SelectedItem; 
            ViewModel.classNFeCabecalho cab = itemCa as ViewModel.classNFeCabecalho;

            MessageBoxResult result = MessageBox.Show("Deseja apagar as Duplicatas para esta Nota Fiscal?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:

                    if (s_Duplicata.ListDuplicataNFe != null)
                    {
                        // Movements are removed per installment id before the installments
                        // themselves are deleted.
                        foreach (ViewModel.ClassDuplicataNFe item in s_Duplicata.ListDuplicataNFe)
                            await Update.ExcSql(SharedVariables.apps.StrConn, "delete from banco_movimentos where id_titulo ='" + item.id.ToString() + "'");

                    }
                    if (await s_Duplicata.DeletarDuplicataNFe(StrConn, id_nfe, d.id_clifor))
                    {
                        // The grid is reloaded only when DeletarDuplicataNFe reports success.
                        GridTitulo.ItemsSource = await s_Duplicata.BuscaDuplicataNFe(StrConn, id_nfe, d.id_clifor, "NFE");
                        if (GridTitulo.SelectedItem != null)
                        {
                            GridTitulo.SelectedIndex = 0;
                        }
                        txtBtnAdd.Text = "Add..";
                        // The header's fin_nfe value decides which of the two tags the add image
                        // gets after deletion.
                        if (cab.fin_nfe.Equals("2") ||
                            cab.fin_nfe.Equals("4") ||
                            cab.fin_nfe.Equals("1.1") ||
                            cab.fin_nfe.Equals("1.2"))
                        {
                            imgAddTitulo.Tag = "AD";
                        }
                        else
                        {
                            imgAddTitulo.Tag = "AE";
                        }
                    }
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }

        /// <summary>
        /// Copies the selected carrier's data into the transport fields and text boxes, and blanks
        /// them all when nothing is selected.
        /// </summary>
        private void cbxTrans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxTrans.SelectedItem != null)
            {
                var itens = new List<object>();
                // The single selected item is wrapped in a list so the foreach below casts it to
                // classListClifor and runs exactly once.
                itens.Add(cbxTrans.SelectedItem);

                foreach (ViewModel.classListClifor item in itens)
                {
                    transp_cnpj = item.cnpj_cpf;
                    transp_xname = item.razaosocial;
                    transp_ie = item.inscricao_ci;
                    // The address is built as street, comma, number and complement, and stored
                    // both in the field and in edtxEnder.
                    transp_ender = item.logradouro + ", " + item.numero + " " + item.complemento;
                    edtxEnder.Text = transp_ender;
                    transp_xmun = item.cidade;
                    transp_uf = item.uf;
                    transp_placa = item.placa_transp.Trim();
                    transp_placa_uf = item.placauf_transp;
                    id_Trans_Padrao = item.id_clifor;

                    edtCPFCNPJ_TR.Text = item.cnpj_cpf;
                    edtCidade_TR.Text = item.cidade;
                    edtUF_TR.Text = item.uf;
                    edtPlaca.Text = item.placa_transp.Trim();
                    cbxUF.Text = item.placauf_transp;
                    TR_InsEstadual = item.inscricao_ci;
                    edtTransIE.Text = item.inscricao_ci;
                }
            }
            // A selection cleared to -1, for example by cbxTipFrete_SelectionChanged, resets every
            // transport field and id_Trans_Padrao to empty or 0.
            if (cbxTrans.SelectedIndex == -1)
            {
                transp_cnpj = "";
                transp_xname = "";
                transp_ie = "";
                transp_ender = "";
                edtxEnder.Text = "";
                transp_xmun = "";
                transp_uf = "";
                transp_placa = "";
                transp_placa_uf = "";
                id_Trans_Padrao = 0;

                edtCPFCNPJ_TR.Text = "";
                edtTransIE.Text = "";
                edtCidade_TR.Text = "";
                edtUF_TR.Text = "";
                edtPlaca.Text = "";
                cbxUF.Text = "";
                TR_InsEstadual = "";
            }
        }

        /// <summary>
        /// Opens the title editor for the first installment, and only when a header is selected,
        /// editing is enabled, a row is selected and the add image tag is "EA". Any exception is
        /// written to the console, sent by email.EnviaErro and shown in a message.
        /// </summary>
        private async void GridTitulo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                object Item = GridNFe.SelectedItem;
                ViewModel.classNFeCabecalho cab = Item as ViewModel.classNFeCabecalho;
                if (cab == null) return;

                if (Habilit && GridTitulo.SelectedIndex != -1)
                {
                    if (imgAddTitulo.Tag.Equals("EA"))
                    {
                        // Selection is forced to the first row, so the editor always opens on that
                        // installment whichever row was clicked.
                        GridTitulo.SelectedIndex = 0;
                        object itemDup = GridTitulo.SelectedItem;
                        ViewModel.ClassDuplicataNFe item = itemDup as ViewModel.ClassDuplicataNFe;
                        if (item != null)
                        {
                            cad_titulos _Titulos = new cad_titulos() { Owner = this.Owner };
                            _Titulos.btnAdd.Visibility = Visibility.Hidden;
                            await _Titulos.myTag("REC", item.id_clifor, cab.tipo_cadastro);
                            await _Titulos.Restaurar(item.id, item.id_nf, 0, 0, 0, 0, item.id_clifor);
                            // The list and grid are refreshed only when the editor closes with a
                            // true dialog result.
                            if (_Titulos.ShowDialog() == true)
                            {
                                var t = new Thread(() =>
                                {
                                    Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Normal;
                                    // The new thread only queues the term reload onto the UI
                                    // dispatcher, so ListaPrazo runs on the UI thread, and this
                                    // method does not wait for it.
                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                                    {
                                        await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
                                    }));
                                });
                                t.Start();
                                GridTitulo.ItemsSource = await s_Duplicata.BuscaDuplicataNFe(StrConn, id_nfe, item.id_clifor, "NFE");
                                foreach (ViewModel.ClassDuplicataNFe items in s_Duplicata.ListDuplicataNFe)
                                {
                                    bool GerarBoleto = await s_Duplicata.BoletoHomologado(SharedVariables.apps.StrConn, items.cod_banco);
                                    // The column's visibility is reset for each installment, so
                                    // the last row's bank decides whether boleto generation shows.
                                    columGerarBoleto.Visibility = GerarBoleto == true ? Visibility.Visible : Visibility.Hidden;
                                }
                            }
                        }
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                email.EnviaErro("NFE - GridTitulo_MouseDoubleClick()", ex.ToString());
                MessageBox.Show("Houve ao Gerar parcela dos Titulos: " + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            return;
        }

        /// <summary>
        /// Same flow as the double-click handler, but it also calls TelaChamado("NFe") on the
        /// editor and has no exception handling.
        /// </summary>
        private async void DetalheDuplicata_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit || GridTitulo.SelectedIndex == -1) return;

            object Item = GridNFe.SelectedItem;
            ViewModel.classNFeCabecalho cab = Item as ViewModel.classNFeCabecalho;
            if (cab == null) return;

            if (imgAddTitulo.Tag.Equals("EA"))
            {
                GridTitulo.SelectedIndex = 0;
                object itemDup = GridTitulo.SelectedItem;
                ViewModel.ClassDuplicataNFe item = itemDup as ViewModel.ClassDuplicataNFe;
                if (item != null)
                {
                    cad_titulos _Titulos = new cad_titulos() { Owner = this.Owner };
                    _Titulos.btnAdd.Visibility = Visibility.Hidden;
                    _Titulos.TelaChamado("NFe");
                    await _Titulos.myTag("REC", item.id_clifor, cab.tipo_cadastro);
                    await _Titulos.Restaurar(item.id, item.id_nf, 0, 0, 0, 0, item.id_clifor);
                    if (_Titulos.ShowDialog() == true)
                    {
                        var t = new Thread(() =>
                        {
                            Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Normal;
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                            {
                                await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
                            }));
                        });
                        t.Start();
                        GridTitulo.ItemsSource = await s_Duplicata.BuscaDuplicataNFe(StrConn, id_nfe, item.id_clifor, "NFE");
                        foreach (ViewModel.ClassDuplicataNFe items in s_Duplicata.ListDuplicataNFe)
                        {
                            bool GerarBoleto = await s_Duplicata.BoletoHomologado(SharedVariables.apps.StrConn, items.cod_banco);
                            columGerarBoleto.Visibility = GerarBoleto == true ? Visibility.Visible : Visibility.Hidden;
                        }
                    }
                }
                return;
            }




        }

        /// <summary>
        /// Freight type indexes above 2 clear the carrier and the volume and weight fields. Index 5
        /// hides the volume tab and locks the carrier fields. Other indexes show the tab and unlock
        /// the fields, but only when Habilit is set.
        /// </summary>
        private void cbxTipFrete_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxTipFrete.SelectedIndex > 2)
            {
                // When this changes the carrier selection to -1, the carrier handler runs and
                // blanks the transport fields.
                cbxTrans.SelectedIndex = -1;
                edtQtdVolume.Text = "0";
                cbxEmbalagem.SelectedIndex = -1;
                edtPesoBruto.Text = "0";
                edtPesoLiquido.Text = "0";
            }

            if (cbxTipFrete.SelectedIndex == 5)
            {
                TabInfoVolume.Visibility = Visibility.Hidden;

                if (!Habilit) //Somente Visualizar
                    HabiltCamposTransport(false, false);
                else
                    HabiltCamposTransport(false, true);

            }
            else
            {
                TabInfoVolume.Visibility = Visibility.Visible;

                if (!Habilit) //Somente Visualizar
                    HabiltCamposTransport(false, false);
                else
                    HabiltCamposTransport(true, true);
            }

        }

        /// <summary>
        /// Sets the colour through Util.TrocaCor and sets read-only to the opposite of SimNao on
        /// the same thirteen transport controls, so true makes them editable.
        /// </summary>
        private void HabiltCamposTransport(bool SimNao, bool habilitaQtd)
        {
            global::ViewModel.Util.TrocaCor(cbxTrans, SimNao);
            global::ViewModel.Util.TrocaCor(edtCPFCNPJ_TR, SimNao);
            global::ViewModel.Util.TrocaCor(edtTransIE, SimNao);
            global::ViewModel.Util.TrocaCor(edtCidade_TR, SimNao);
            global::ViewModel.Util.TrocaCor(edtUF_TR, SimNao);
            global::ViewModel.Util.TrocaCor(edtxEnder, SimNao);
            global::ViewModel.Util.TrocaCor(edtPlaca, SimNao);
            global::ViewModel.Util.TrocaCor(cbxUF, SimNao);
            global::ViewModel.Util.TrocaCor(edtRNTRC, SimNao);
            global::ViewModel.Util.TrocaCor(edtBCFrete, SimNao);
            global::ViewModel.Util.TrocaCor(edtAliquota, SimNao);
            global::ViewModel.Util.TrocaCor(edtValServiso, SimNao);
            global::ViewModel.Util.TrocaCor(edtICMSRetido, SimNao);



            cbxTrans.IsReadOnly = !SimNao;
            edtCPFCNPJ_TR.IsReadOnly = !SimNao;
            edtCidade_TR.IsReadOnly = !SimNao;
            edtUF_TR.IsReadOnly = !SimNao;
            edtxEnder.IsReadOnly = !SimNao;
            edtTransIE.IsReadOnly = !SimNao;
            edtPlaca.IsReadOnly = !SimNao;
            cbxUF.IsReadOnly = !SimNao;
            edtRNTRC.IsReadOnly = !SimNao;
            edtBCFrete.IsReadOnly = !SimNao;
            edtAliquota.IsReadOnly = !SimNao;
            edtValServiso.IsReadOnly = !SimNao;
            edtICMSRetido.IsReadOnly = !SimNao;
        }

        /// <summary>
        /// Stops if the e-mail image is disabled ("D"), no header is selected or no printer is
        /// installed. With NFe4_0 it prepares the e-mail window and shows it.
        /// </summary>
        private async void btnEML_Click(object sender, RoutedEventArgs e)
        {
            if (imgEmail.Tag.Equals("D")) return;

            object item = GridNFe.SelectedItem;
            ViewModel.classNFeCabecalho cab = item as ViewModel.classNFeCabecalho;
            if (cab == null) return;

            if (System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count == 0)
            {
                MessageBox.Show("Você não tem nenhum drive de impressora instalada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (NFe4_0)
            {
                CarregaProgresBar.Visibility = Visibility.Visible;
                EmailEnvio envio_email = new EmailEnvio() { Owner = this.Owner };
                // Each PassaIdOrdem call is awaited in order: cancellation for status "C", then
                // the correction letter when carta_correcao is "S", then the NF-e itself.
                if (cab.status.Equals("C")) await envio_email.PassaIdOrdem(cab.id_destinatario, cab.id, cab.dest_email, "NFeCancel");

                envio_email.ImgEmail.Tag = "D";
                if (cab.carta_correcao.Equals("S"))
                {
                    // An exception from the correction-letter step is caught here, so the main
                    // NF-e step below still runs.
                    try
                    {
                        await envio_email.PassaIdOrdem(cab.id_destinatario, cab.id, cab.dest_email, "NFeCarta");
                    }
                    catch (Exception)
                    {
                    }
                }
                envio_email.ImgEmail.Tag = "D";
                await envio_email.PassaIdOrdem(cab.id_destinatario, cab.id, cab.dest_email, "NFe");
                // The dialog is shown through the dispatcher and awaited, so the progress bar is
                // hidden only after the dialog closes.
                await System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    if (envio_email.ShowDialog() == true)
                    {
                    }
                }));
                CarregaProgresBar.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The error row is taken from the clicked button's DataContext and removed from
        /// ListaErros. The list control is refreshed to drop it.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            ViewModel.classListaErroNFe erro = (ViewModel.classListaErroNFe)bt.DataContext;

            ListaErros.Remove(erro);
            myErros.Items.Refresh();
        }

        private void GridNFe_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            object Item = GridNFe.SelectedItem;
            ViewModel.classNFeCabecalho cab = Item as ViewModel.classNFeCabecalho;

            // The cancel, correction-letter and XML items are shown only in NFe4_0 mode.
            if (!NFe4_0)
            {
                mnCancelNF4_0.Visibility = Visibility.Hidden;
                mncartaCorrecao.Visibility = Visibility.Hidden;
                mnVisualizarXML.Visibility = Visibility.Hidden;
            }
            else
            {
                mnCancelNF4_0.Visibility = Visibility.Visible;
                mncartaCorrecao.Visibility = Visibility.Visible;
                mnVisualizarXML.Visibility = Visibility.Visible;
            }


            if (cab != null)
            {
                mnReservarNumero.Visibility = Visibility.Hidden;
                // Status "T" enables cancel and correction, while "D" and "C" disable them. Any
                // other status leaves those tags as they were set before.
                if (cab.status.Equals("T") && !cab.status.Equals("C"))
                {
                    imgMnCancelaNfe.Tag = "A";
                    imgMnCarta.Tag = "A";
                }
                else
                {
                    if (cab.status.Equals("D"))
                    {
                        imgMnCancelaNfe.Tag = "D";
                        imgMnCarta.Tag = "D";
                        // Number reservation is offered only for a "D" header with no access key
                        // that has not already reserved a number.
                        if (string.IsNullOrEmpty(cab.chave_nfe) && !cab.num_reserv)
                        {
                            mnReservarNumero.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            mnReservarNumero.Visibility = Visibility.Hidden;
                        }
                    }

                    if (cab.status.Equals("C"))
                    {
                        imgMnCancelaNfe.Tag = "D";
                        imgMnCarta.Tag = "D";
                    }
                }

                // A null or blank chave_nfe disables the XML item.
                if (string.IsNullOrWhiteSpace(cab.chave_nfe)) imgMnXML.Tag = "D";
                else imgMnXML.Tag = "A";

                // The correction-letter print item appears only when the header has a correction
                // letter ("S").
                if (cab.carta_correcao.Equals("S"))
                    mnImpCartaCorrecao.Visibility = Visibility.Visible;
                else
                    mnImpCartaCorrecao.Visibility = Visibility.Hidden;
            }
            // User permissions are applied after all the visibility and tag settings above.
            PermissoesUsuarios();
        }

        private void cbxTipoFinalidade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cbxIndFinal_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
             // The shared flag is cleared first, so any index but 1, including -1, leaves
             // ConsumidorFinal false.
             SharedVariables.apps.ConsumidorFinal = false;
            if (cbxIndFinal.SelectedIndex == 1)
            {
                SharedVariables.apps.ConsumidorFinal = true;
            }

        }
    }
}
