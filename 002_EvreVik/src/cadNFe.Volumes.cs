/*
 * Event handlers and helpers for the NFe window. They format the duplicate grid, add or remove the
 * sale's representative, and handle Tab in the multi-line text boxes and recipient e-mail filling.
 * They also send cancellation or correction events, reverse stock after a cancellation, reserve an
 * invoice number, and run the volume editing panel. Most handlers read the selected GridNFe row as
 * a classNFeCabecalho, and several write by the shared id_nfe field. Image Tag strings act as
 * on/off flags that handlers check before doing anything. Volume editing runs in a fixed order: an
 * add or edit handler sets InsertOuEditVolume to "I" or "E" and unlocks the fields, then
 * btnOkVolume_Click validates and dispatches on that mode.
 */
using ClosedXML.Excel;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace EvreVik {
    /// <summary>
    /// Lógica interna para cadNFe.xaml
    /// </summary>
    public partial class cadNFe : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        /// <summary>
        /// Runs for every row the duplicate grid loads and rebuilds its fifth column (index 4) as a
        /// text column bound to vdup, shown as currency with CasasDecimais decimals. For example,
        /// CasasDecimais 2 gives format "C2", so 1234.5 shows as "R$ 1.234,50". Any exception while
        /// building it is ignored.
        /// </summary>
        private void GridTitulo_LoadingRow(object sender, DataGridRowEventArgs e) {
            ViewModel.ClassDuplicataNFe Item = (e.Row.DataContext as ViewModel.ClassDuplicataNFe);

            if (Item != null) {
                try {
                    DataGridTextColumn VdupColumn = new DataGridTextColumn();
                    VdupColumn.Header = "Valor do Título";
                    var binding = new System.Windows.Data.Binding("vdup");
                    // A fixed pt-BR culture keeps the currency symbol and separators from
                    // following the machine's locale.
                    binding.ConverterCulture = new System.Globalization.CultureInfo("pt-BR");
                    binding.StringFormat = "C" + CasasDecimais.ToString();
                    VdupColumn.Binding = binding;
                    Style style = new Style(typeof(DataGridCell));
                    Setter setter = new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center);
                    style.Setters.Add(setter);
                    Style style2 = new Style(typeof(DataGridColumnHeader));
                    Setter setter2 = new Setter(Control.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                    style2.Setters.Add(setter2);
                    VdupColumn.HeaderStyle = style2;
                    VdupColumn.CellStyle = style;
                    // Index 4 must already exist in Columns; assigning replaces that column in
                    // place.
                    GridTitulo.Columns[4] = VdupColumn;
                    GridTitulo.ColumnWidth = new DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Auto);
                    GridTitulo.SelectionMode = DataGridSelectionMode.Single;
                } catch (Exception) {

                }
            }
        }

        /// <summary>
        /// imgAddExcluirRep.Tag drives this button. "ED" and "AD" do nothing, and "EA" asks to
        /// remove the representative. "AA" looks one up and, when BuscaIdRepresentante returns an
        /// id above zero, switches the button and its tooltip texts to the remove state "EA".
        /// </summary>
        private async void BtnExcluirRep_Click(object sender, RoutedEventArgs e) {
            if (imgAddExcluirRep.Tag.Equals("ED") || imgAddExcluirRep.Tag.Equals("AD")) {
                return;
            } else {
                var selectedItem = GridNFe.SelectedItem;

                ViewModel.classNFeCabecalho Item = selectedItem as ViewModel.classNFeCabecalho;

                if (Item == null) return;

                if (imgAddExcluirRep.Tag.Equals("EA")) {
                    MessageBoxResult result = MessageBox.Show("Deseja excluir o representante desta venda?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    // Only Yes removes; any other answer leaves the invoice unchanged.
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            ExcluirRepresentante();
                            break;

                        case MessageBoxResult.Cancel:
                            break;
                    }
                } else if (imgAddExcluirRep.Tag.Equals("AA")) {
                    if (await BuscaIdRepresentante() > 0) {
                        imgAddExcluirRep.Tag = "EA";
                        txtTipTitulo.Text = "Excluir Reperesentante";
                        txtTipMsg.Text = "Excluir o Representante desta venda.";
                    } else {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Clears id_representante in nfe_cabecalho. Only when the update reports success does it
        /// zero commission and ids on the row, the form and the id_representante field, and turn
        /// the button back to the add state "AA". Being async void, callers can't await it.
        /// </summary>
        private async void ExcluirRepresentante() {
            var selectedItem = GridNFe.SelectedItem;

            ViewModel.classNFeCabecalho Item = selectedItem as ViewModel.classNFeCabecalho;

            if (Item == null) return;

            // The update is keyed by the id_nfe field, while the in-memory changes go to the
            // selected grid row.
            if (await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set id_representante = null where id ='" + id_nfe.ToString() + "';")) {
                Item.comissao = 0;
                Item.id_representante = 0;
                id_representante = 0;
                edtRepresentante.Text = "";
                edtComissao.Text = "0";
                imgAddExcluirRep.Tag = "AA";
                txtTipTitulo.Text = "Adicionar Reperesentante";
                txtTipMsg.Text = "Adicionar o Representante desta venda.";
                // Refresh is needed because the row's properties were changed directly on the
                // bound object.
                GridNFe.Items.Refresh();
            }
        }

        /// <summary>
        /// Tab with no selection inserts four spaces at the caret and moves the caret past them, so
        /// caret 10 becomes 14, and marks the key handled so it goes no further. With a selection,
        /// Tab is only marked handled. Key.Oem3 is always marked handled.
        /// </summary>
        private void edtInfoComple_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Oem3) {
                e.Handled = true;
            }
            if (e.Key == Key.Tab) {
                if (edtInfoComple.SelectionLength > 0) {
                    e.Handled = true;
                }
                else {
                    int i = edtInfoComple.CaretIndex;
                    edtInfoComple.Text = edtInfoComple.Text.Insert(i, "    ");
                    edtInfoComple.CaretIndex = i + 4;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same Tab and Key.Oem3 handling as edtInfoComple_KeyDown, applied to the fiscal-info box.
        /// </summary>
        private void edtInfoFisco_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Oem3) {
                e.Handled = true;
            }
            if (e.Key == Key.Tab) {
                if (edtInfoFisco.SelectionLength > 0) {
                    e.Handled = true;
                }
                else {
                    int i = edtInfoFisco.CaretIndex;
                    edtInfoFisco.Text = edtInfoFisco.Text.Insert(i, "    ");
                    edtInfoFisco.CaretIndex = i + 4;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Does nothing when imgAtuaEmail.Tag is "D". Otherwise it loads the recipient's e-mails
        /// and prepends each one flagged email_nfe, separated by ";". For example, field "a@x" plus
        /// flagged "b@y" becomes "b@y;a@x", and an empty field takes the address alone.
        /// </summary>
        private async void btnAtualEmail_Click(object sender, RoutedEventArgs e) {
            if (imgAtuaEmail.Tag.Equals("D")) return;

            if (await s_Email.ListaEmail(StrConn, id_destinatario) != null) {
                foreach (global::ViewModel.classEmail EmailItem in s_Email.ListEmail) {
                    if (EmailItem.email_nfe) {
                        if (!edtEmailDest.Text.Trim().Equals("")) {
                            // Presence is tested with Contains on the whole field text, so a match
                            // anywhere in the string counts as already there.
                            if (!edtEmailDest.Text.Contains(EmailItem.email)) {
                                edtEmailDest.Text = EmailItem.email + ";" + edtEmailDest.Text.Trim();
                            }
                        } else {
                            edtEmailDest.Text = EmailItem.email;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends an event for the selected invoice; Tipo "Cancelar" cancels and any other value
        /// takes the correction-letter path. On success, a cancellation marks the row "C", opens
        /// the e-mail dialog and reverses stock, reservations, duplicates and imported-entry
        /// quantities, while a correction letter only opens the e-mail dialog. On failure, env's
        /// error list is shown. Returns false only when no invoice is selected and true otherwise,
        /// even when the send failed.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> EnvioDeEventoNFe(string Tipo) {
            var selectedItem = GridNFe.SelectedItem;

            ViewModel.classNFeCabecalho Item = selectedItem as ViewModel.classNFeCabecalho;

            if (Item == null) return false;

            // Packs the header fields the event needs, including the correction sequence
            // carta_nseqevento.
            NFe.dadosEventos ListDadosEventos = new NFe.dadosEventos(
                Item.id,
                Item.modelo,
                Item.chave_nfe,
                Item.emi_uf,
                Item.data_emissao,
                Item.dest_razao_social,
                Item.dest_email,
                Item.carta_nseqevento
                );

            // tpamb picks the environment; the certificate path and password come from the shared
            // app settings.
            bool result = await env.EnvioDeEventoNFeNFCe(
                tpamb,
                Tipo, 
                ListDadosEventos, 
                SharedVariables.apps.CaminhoCertificado, 
                SharedVariables.apps.SenhaCertificado
                );

            if (result) {
                if (Tipo.Equals("Cancelar")) {
                    Item.status = "C";
                    imgEnv.Tag = "D";
                    imgSituacao.Tag = "C";
                    // Changing the icon and refreshing makes the grid show the cancelled state
                    // without reloading the list.
                    Item.img = "/Icons;component/Imagens_16x16/Cancelar_16x16.png";
                    GridNFe.Items.Refresh();

                    //tela que envia o email
                    EmailEnvio envio_email = new EmailEnvio {
                        Owner = Owner
                    };
                    // PassaIdOrdem is awaited before ShowDialog, which blocks until the e-mail
                    // window closes, so the stock reversal below runs only after that.
                    await envio_email.PassaIdOrdem(Item.id_destinatario, Item.id, Item.dest_email, "NFeCancel");

                    envio_email.ShowDialog();

                    //volta o estoque

                    //Nota produto
                    if (cbxTipoNf.SelectedIndex == 1) {
                        foreach (ViewModel.classNFeProduto Item2 in s_NfeProduto.ListProduto) {
                            await eIEstoq.InsertEstoqueMovimentos(
                            SharedVariables.apps.StrConn,
                            "S",
                            "S",
                            Item2.id_prod,
                            Item2.qtd,
                            4,
                            "ID NFe " + Item2.id_nfe.ToString() + " MOV. DE ESTOQUE CANCELAMENTO NFE",
                            SharedVariables.apps.id_user,
                            "NFE",
                            Item2.id_nfe);

                            await eIEstoq.InsertEstoqueMovimentos(
                            SharedVariables.apps.StrConn,
                            "E",
                            "S",
                            Item2.id_prod,
                            Item2.qtd,
                            Item2.ax_padrao,
                            "ID NFe " + Item2.id_nfe.ToString() + " MOV. DE ESTOQUE CANCELAMENTO NFE",
                            SharedVariables.apps.id_user,
                            "NFE",
                            Item2.id_nfe);

                            await Update.ExcSql(SharedVariables.apps.StrConn, "delete from estoque_terceiros_controle where id_nfe_saida ='" + id_nfe.ToString() + "'");
                        }
                    } else if (cbxTipoNf.SelectedIndex == 0) { //devolução
                        foreach (ViewModel.classNFeProduto Item2 in s_NfeProduto.ListProduto) {
                            await eIEstoq.InsertEstoqueMovimentos(
                            SharedVariables.apps.StrConn,
                            "S",
                            "S",
                            Item2.id_prod,
                            Item2.qtd,
                            Item2.ax_padrao,
                            "ID NFe " + Item2.id_nfe.ToString() + " MOV. DE ESTOQUE CANCELAMENTO NFE",
                            SharedVariables.apps.id_user,
                            "NFE",
                            Item2.id_nfe);
                        }
                    }

                    // After either branch, reserved quantities for the invoice drop to zero. Its
                    // duplicates get cancelado 'T' and a suffix appended to obs.
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = '0' where id_nfe ='" + id_nfe.ToString() + "'");
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set cancelado = 'T', obs = obs || ' - CANCELADO PELA NFE' WHERE id_nf = '" + id_nfe.ToString() + "'");
                    //Retorna o ID das notas de entrada para o Falcon_Auxiliar
                    foreach (ViewModel.classNFeProduto it in s_NfeProduto.ListProduto.Where(x => x.id_prod_nfe_entrada > 0)) {
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_imp_produto set qtd_aux_falcon = qtd_aux_falcon + '" + Aux.ReplaceVirgula(it.qtd.ToString()) + "' where id ='" + it.id_prod_nfe_entrada.ToString() + "';");
                    }
                } else { //carta de correção
                         //tela que envia o email
                    EmailEnvio envio_email = new EmailEnvio {
                        Owner = Owner
                    };

                    await envio_email.PassaIdOrdem(Item.id_destinatario, Item.id, Item.dest_email, "NFeCarta");

                    envio_email.ShowDialog();
                }
            } else {
                // Exposes env's errors in myErros so the user can see why the send failed.
                ListaErros = env.ListaErros;
                myErros.ItemsSource = ListaErros;
                CarregaProgresBar.Visibility = Visibility.Hidden;
            }
            // Reached after every send attempt, so the progress bar ends hidden whatever the
            // outcome.
            CarregaProgresBar.Visibility = Visibility.Hidden;
            return true;
        }

        /// <summary>
        /// Cancels locally without sending any event. It applies the same row changes and the same
        /// stock, reservation, duplicate and imported-quantity reversal as the cancel branch of
        /// EnvioDeEventoNFe, without the e-mail dialog. Returns false only when no invoice is
        /// selected.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> EstornoModoLiteCancelamento() {
            var selectedItem = GridNFe.SelectedItem;

            ViewModel.classNFeCabecalho Item = selectedItem as ViewModel.classNFeCabecalho;

            if (Item == null) return false;

            Item.status = "C";
            imgEnv.Tag = "D";
            imgSituacao.Tag = "C";
            Item.img = "/Icons;component/Imagens_16x16/Cancelar_16x16.png";
            GridNFe.Items.Refresh();

            //volta o estoque

            //Nota produto
            if (cbxTipoNf.SelectedIndex == 1) {
                foreach (ViewModel.classNFeProduto Item2 in s_NfeProduto.ListProduto) {
                    await eIEstoq.InsertEstoqueMovimentos(
                    SharedVariables.apps.StrConn,
                    "S",
                    "S",
                    Item2.id_prod,
                    Item2.qtd,
                    4,
                    "ID NFe " + Item2.id_nfe.ToString() + " MOV. DE ESTOQUE CANCELAMENTO NFE",
                    SharedVariables.apps.id_user,
                    "NFE",
                    Item2.id_nfe);

                    await eIEstoq.InsertEstoqueMovimentos(
                    SharedVariables.apps.StrConn,
                    "E",
                    "S",
                    Item2.id_prod,
                    Item2.qtd,
                    Item2.ax_padrao,
                    "ID NFe " + Item2.id_nfe.ToString() + " MOV. DE ESTOQUE CANCELAMENTO NFE",
                    SharedVariables.apps.id_user,
                    "NFE",
                    Item2.id_nfe);
                }
            } else if (cbxTipoNf.SelectedIndex == 0) { //devolução
                foreach (ViewModel.classNFeProduto Item2 in s_NfeProduto.ListProduto) {
                    await eIEstoq.InsertEstoqueMovimentos(
                    SharedVariables.apps.StrConn,
                    "S",
                    "S",
                    Item2.id_prod,
                    Item2.qtd,
                    Item2.ax_padrao,
                    "ID NFe " + Item2.id_nfe.ToString() + " MOV. DE ESTOQUE CANCELAMENTO NFE",
                    SharedVariables.apps.id_user,
                    "NFE",
                    Item2.id_nfe);
                }
            }

            await Update.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = '0' where id_nfe ='" + id_nfe.ToString() + "'");
            await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set cancelado = 'T', obs = obs || ' - CANCELADO PELA NFE' WHERE id_nf = '" + id_nfe.ToString() + "'");
            //Retorna o ID das notas de entrada para o Falcon_Auxiliar
            foreach (ViewModel.classNFeProduto it in s_NfeProduto.ListProduto.Where(x => x.id_prod_nfe_entrada > 0)) {
                await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_imp_produto set qtd_aux_falcon = qtd_aux_falcon + '" + Aux.ReplaceVirgula(it.qtd.ToString()) + "' where id ='" + it.id_prod_nfe_entrada.ToString() + "';");
            }
            await Update.ExcSql(SharedVariables.apps.StrConn, "delete from estoque_terceiros_controle where id_nfe_saida ='" + Item.id.ToString() + "';");

            // Callers may show the progress bar while this runs; it is hidden on the success path.
            CarregaProgresBar.Visibility = Visibility.Hidden;
            return true;
        }

        private void cbxCliente_KeyUp(object sender, KeyEventArgs e) {
        }

        /// <summary>
        /// Reserves the next number for the selected invoice after confirmation. It sets num_reserv
        /// first and stops if that update reports failure. It then reads number and series for
        /// model "55", sets emission and exit dates to now, renumbers the duplicates and saves
        /// number and series to nfe_cabecalho.
        /// </summary>
        private async void mnReservarNumero_Click(object sender, RoutedEventArgs e) {
            var selectedItem = GridNFe.SelectedItem;

            ViewModel.classNFeCabecalho Item = selectedItem as ViewModel.classNFeCabecalho;
            if (Item == null) return;

            // Both stay 0 when tpamb is neither 1 nor 2 or the sequence list is empty, and 0 is
            // then what gets written.
            uint nfe_num_seq = 0;
            int serie = 0;

            MessageBoxResult result = MessageBox.Show("Deseja reservar um número para essa nota fiscal? Após reservar não é possível desreservar!", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

            switch (result) {
                case MessageBoxResult.Yes:
                    if (await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set num_reserv=true where id ='" + Item.id.ToString() + "';")) {
                        //seleciona e soma número das NFe
                        if (tpamb == 1) {
                            await s_NumerosNFE.SelectNumSeqNFe(StrConn, "55");
                            // When the list has several entries, the last one wins.
                            foreach (ViewModel.classNumNFe it in s_NumerosNFE.ListNumerosSeqNFe) {
                                nfe_num_seq = it.nfe_num_seq;
                                serie = it.serie;
                            }
                        } else if (tpamb == 2) {
                            await s_NumerosNFE.SelectNumSeqNFeHomo(StrConn, "55");
                            foreach (ViewModel.classNumNFe it in s_NumerosNFE.ListNumerosSeqNFeHomo) {
                                nfe_num_seq = it.nfe_num_seq;
                                serie = it.serie;
                            }
                        }

                        Item.num_nfe = nfe_num_seq;
                        edtNNFiscal.Text = nfe_num_seq.ToString();
                        edtNSerie.Text = serie.ToString();
                        data_emissao = DateTime.Now;
                        data_saida = DateTime.Now;
                        Item.data_emissao = data_emissao;
                        Item.data_saida = data_saida;
                        Item.num_reserv = true;

                        //Altera números da duplicatas
                        await s_Duplicata.BuscaDuplicataNFe(StrConn, id_nfe, Item.id_destinatario, "NFE");
                        foreach (ViewModel.ClassDuplicataNFe Item2 in s_Duplicata.ListDuplicataNFe) {
                            // Each duplicate keeps the part after its first '-' and takes the new
                            // invoice number in front. For example, "12-002" with number 345
                            // becomes "345-002". Index 1 needs a dash in ndup.
                            string[] NumDup = Item2.ndup.Split('-');
                            await ExecutaComParametros("update nfe_duplicata set ndup = @p0 where id = @p1", edtNNFiscal.Text.Trim() + "-" + NumDup[1], Item2.id.ToString());
                        }

                        // Number, series and id all travel as text parameters; the form fields are
                        // trimmed before saving.
                        await ExecutaComParametros("update nfe_cabecalho set num_nfe = @p0, serie = @p1 where id = @p2", edtNNFiscal.Text.Trim(), edtNSerie.Text.Trim(), Item.id.ToString());
                        GridNFe.Items.Refresh();
                        MessageBox.Show("O Número " + nfe_num_seq.ToString() + " foi reservado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    break;

                case MessageBoxResult.Cancel:
                    break;
            }
        }

        /// <summary>
        /// Opens its own connection and binds the values in order as p0, p1 and so on, typed
        /// Unknown so PostgreSQL infers each type from the SQL around it. Returns true when the
        /// command completes and false on any exception, which is not rethrown.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> ExecutaComParametros(string sql, params string[] valores) {
            try {
                using (NpgsqlConnection conn = new NpgsqlConnection(SharedVariables.apps.StrConn)) {
                    await conn.OpenAsync();
                    using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn)) {
                        for (int i = 0; i < valores.Length; i++) {
                            cmd.Parameters.Add(new NpgsqlParameter("p" + i.ToString(), NpgsqlTypes.NpgsqlDbType.Unknown) { Value = valores[i] });
                        }
                        await cmd.ExecuteNonQueryAsync();
                        return true;
                    }
                }
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Falls back to "0" whenever Aux.IsNumeric rejects the text left in the field.
        /// </summary>
        private void edtQtdVolume_LostFocus(object sender, RoutedEventArgs e) {
            if (!Aux.IsNumeric(edtQtdVolume.Text)) edtQtdVolume.Text = "0";
        }

        private void edtPesoBruto_LostFocus(object sender, RoutedEventArgs e) {
            if (!Aux.IsNumeric(edtPesoBruto.Text)) edtPesoBruto.Text = "0";
        }

        private void edtPesoLiquido_LostFocus(object sender, RoutedEventArgs e) {
            if (!Aux.IsNumeric(edtPesoLiquido.Text)) edtPesoLiquido.Text = "0";
        }

        /// <summary>
        /// Passes only top-row and numpad digits plus the Decimal, comma and period keys; every
        /// other key, Backspace and arrows included, is marked handled. Only Key is tested, so
        /// modifier state doesn't change the outcome.
        /// </summary>
        private void edtQtdVolume_KeyDown(object sender, KeyEventArgs e) {
            if ((e.Key == Key.Decimal || e.Key == Key.OemComma) || e.Key == Key.OemPeriod) {
                e.Handled = false; //limita que no campo só tenha vírgula
            } else if (e.Key >= Key.D0 && e.Key <= Key.D9) {
                e.Handled = false; //limita os valores do campo só a numeros
            } else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) {
                e.Handled = false; //limita os valores do campo só a numeros
            } else e.Handled = true;
        }

        /// <summary>
        /// Same key filter as edtQtdVolume_KeyDown, for the gross weight.
        /// </summary>
        private void edtPesoBruto_KeyDown(object sender, KeyEventArgs e) {
            if ((e.Key == Key.Decimal || e.Key == Key.OemComma) || e.Key == Key.OemPeriod) {
                e.Handled = false; //limita que no campo só tenha vírgula
            } else if (e.Key >= Key.D0 && e.Key <= Key.D9) {
                e.Handled = false; //limita os valores do campo só a numeros
            } else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) {
                e.Handled = false; //limita os valores do campo só a numeros
            } else e.Handled = true;
        }

        /// <summary>
        /// Same key filter as edtQtdVolume_KeyDown, for the net weight.
        /// </summary>
        private void edtPesoLiquido_KeyDown(object sender, KeyEventArgs e) {
            if ((e.Key == Key.Decimal || e.Key == Key.OemComma) || e.Key == Key.OemPeriod) {
                e.Handled = false; //limita que no campo só tenha vírgula
            } else if (e.Key >= Key.D0 && e.Key <= Key.D9) {
                e.Handled = false; //limita os valores do campo só a numeros
            } else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) {
                e.Handled = false; //limita os valores do campo só a numeros
            } else e.Handled = true;
        }

        /// <summary>
        /// Edit and delete need a selected invoice and at least one volume. Add also needs
        /// imgOk.Tag not "D". For status "T" or "C", only the icon tags become "D" while IsEnabled
        /// stays as set; add and edit return early on a "D" tag.
        /// </summary>
        private void GridVolumes_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            ViewModel.classNFeCabecalho Item = GridNFe.SelectedItem as ViewModel.classNFeCabecalho;

            if (Item == null || GridVolumes.Items.Count == 0) {
                mnImgEdtVol.Tag = "D";
                mnEditarVolume.IsEnabled = false;
                mnImgExcluirVolume.Tag = "D";
                mnExcluirVolume.IsEnabled = false;
            } else {
                mnImgEdtVol.Tag = "A";
                mnEditarVolume.IsEnabled = true;
                mnImgExcluirVolume.Tag = "A";
                mnExcluirVolume.IsEnabled = true;
            }

            if (Item == null || imgOk.Tag.Equals("D")) {
                mnImgAddVol.Tag = "D";
                mnAddVolume.IsEnabled = false;
            } else {
                mnImgAddVol.Tag = "A";
                mnAddVolume.IsEnabled = true;
                if (Item.status.Equals("T") || Item.status.Equals("C")) {
                    mnImgAddVol.Tag = "D";
                    mnImgEdtVol.Tag = "D";
                    mnImgExcluirVolume.Tag = "D";
                }
            }
        }

        private void GridVolumes_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            RestaurarVolumes();
        }

        /// <summary>
        /// Copies the selected volume into the form. The packaging combo gets the unit in
        /// s_unidU.ListUnidades whose sigla matches. An empty sigla clears the combo on the first
        /// pass, and no match or an empty unit list leaves it unchanged.
        /// </summary>
        private void RestaurarVolumes() {
            EvreVik.ViewModel.ClassNFeVolume Item = GridVolumes.SelectedItem as EvreVik.ViewModel.ClassNFeVolume;

            if (Item == null) return;

            edtQtdVolume.Text = Item.qvol.ToString();
            edtMarca.Text = Item.marca;
            edtNumVolume.Text = Item.num_vol;
            edtPesoLiquido.Text = Item.peso_liq.ToString();
            edtPesoBruto.Text = Item.peso_bruto.ToString();

            foreach (ViewModel.classUnidade it in s_unidU.ListUnidades) {
                if (String.IsNullOrEmpty(Item.sigla)) {
                    cbxEmbalagem.SelectedIndex = -1;
                    break;
                }
                if (it.sigla == Item.sigla) {
                    cbxEmbalagem.SelectedItem = it;
                    break;
                }
            }
        }

        private void GridVolumes_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            // Scrolling is delegated to the shared mouse helper, passing the grid.
            global::ViewModel.mouse.PreviewMouseWheel(GridVolumes, e);
        }

        /// <summary>
        /// Opens the panel in insert mode with cleared, unlocked fields, but only when the menu
        /// icon tag isn't "D".
        /// </summary>
        private void mnAddVolume_Click(object sender, RoutedEventArgs e) {
            if (mnImgAddVol.Tag.Equals("D")) return;

            InsertOuEditVolume = "I";
            LimparVolumes();
            HabilitarVolumes(true);
            PainelVolume.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same insert setup as the menu item, without a tag check.
        /// </summary>
        private void btnAddVolGrid_Click(object sender, RoutedEventArgs e) {
            InsertOuEditVolume = "I";
            LimparVolumes();
            HabilitarVolumes(true);
            PainelVolume.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same insert setup behind imgAddVolume's tag, leaving panel visibility as it is.
        /// </summary>
        private void btnAddVolume_Click(object sender, RoutedEventArgs e) {
            if (imgAddVolume.Tag.Equals("D")) return;
            InsertOuEditVolume = "I";
            LimparVolumes();
            HabilitarVolumes(true);
        }

        /// <summary>
        /// Edit mode unlocks first and then refills from the selected volume. With no selection,
        /// RestaurarVolumes returns early and the fields keep what they held.
        /// </summary>
        private void mnEditarVolume_Click(object sender, RoutedEventArgs e) {
            if (mnImgEdtVol.Tag.Equals("D")) return;
            InsertOuEditVolume = "E";
            HabilitarVolumes(true);
            RestaurarVolumes();
            PainelVolume.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same edit setup as the menu item, guarded by imgEditarVolume's tag.
        /// </summary>
        private void btnEditarVolume_Click(object sender, RoutedEventArgs e) {
            if (imgEditarVolume.Tag.Equals("D")) return;
            InsertOuEditVolume = "E";
            HabilitarVolumes(true);
            RestaurarVolumes();
            PainelVolume.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// After confirmation it deletes the volume row, and takes it out of sVolume.ListNFeVolumes
        /// only when the delete reports success.
        /// </summary>
        private async void mnExcluirVolume_Click(object sender, RoutedEventArgs e) {
            var selectedItem = GridVolumes.SelectedItem;

            ViewModel.ClassNFeVolume Item = selectedItem as ViewModel.ClassNFeVolume;

            if (Item == null) return;

            MessageBoxResult result = MessageBox.Show("Deseja realmente excluir esse volume?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

            switch (result) {
                case MessageBoxResult.Yes:
                    if (await Update.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_volume where id ='" + Item.id.ToString() + "'")) {
                        sVolume.ListNFeVolumes.Remove(Item);
                        GridVolumes.Items.Refresh();
                    }
                    break;

                case MessageBoxResult.Cancel:
                    break;
            }
        }

        /// <summary>
        /// A packaging unit is required, then InsertOuEditVolume picks InsertVolume or
        /// EditarVolume. An empty mode or a failed save leaves the mode and fields untouched. After
        /// a save, the mode is cleared, add and edit come back, OK is disabled and the fields lock,
        /// with the panel still visible.
        /// </summary>
        private async void btnOkVolume_Click(object sender, RoutedEventArgs e) {
            if (!ValidaVolumes()) return;

            if (InsertOuEditVolume.Equals("I")) {
                if (!await InsertVolume()) return;
            } else if (InsertOuEditVolume.Equals("E")) {
                if (!await EditarVolume()) return;
            } else {
                return;
            }
            InsertOuEditVolume = "";
            imgAddVolume.Tag = "A";
            imgEditarVolume.Tag = "A";
            imgOkVolume.Tag = "D";
            HabilitarVolumes(false);
        }

        /// <summary>
        /// The floating add button shows only with an invoice selected and a freight type chosen
        /// other than index 5.
        /// </summary>
        private void GridVolumes_MouseEnter(object sender, MouseEventArgs e) {
            ViewModel.classNFeCabecalho Item = GridNFe.SelectedItem as ViewModel.classNFeCabecalho;

            if (Item == null) return;

            if (cbxTipFrete.SelectedIndex != -1 && cbxTipFrete.SelectedIndex != 5) btnAddVolGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Applies the same test when the pointer is over the button itself.
        /// </summary>
        private void btnAddVolGrid_MouseEnter(object sender, MouseEventArgs e) {
            ViewModel.classNFeCabecalho Item = GridNFe.SelectedItem as ViewModel.classNFeCabecalho;

            if (Item == null) return;

            if (cbxTipFrete.SelectedIndex != -1 && cbxTipFrete.SelectedIndex != 5) btnAddVolGrid.Visibility = Visibility.Visible;
        }

        private void GridVolumes_MouseLeave(object sender, MouseEventArgs e) {
            // Hides the floating add button whenever the pointer leaves the grid.
            btnAddVolGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Clears the mode and fields, locks them and hides the panel. The icon tags keep whatever
        /// HabilitarVolumes(true) left.
        /// </summary>
        private void btnCancVolume_Click(object sender, RoutedEventArgs e) {
            InsertOuEditVolume = "";
            LimparVolumes();
            HabilitarVolumes(false);
            PainelVolume.Visibility = Visibility.Hidden;
        }

        private void LimparVolumes() {
            edtQtdVolume.Text = "";
            edtMarca.Text = "";
            edtNumVolume.Text = "";
            cbxEmbalagem.SelectedIndex = -1;
            edtPesoLiquido.Text = "";
            edtPesoBruto.Text = "";
        }

        /// <summary>
        /// Sets colour and editability of the six volume inputs together. Only enabling touches the
        /// icon tags (add and edit "D", OK "A"); on disable, resetting them is left to the caller,
        /// as btnOkVolume_Click does.
        /// </summary>
        private void HabilitarVolumes(bool SimNao) {
            global::ViewModel.Util.TrocaCor(edtQtdVolume, SimNao);
            global::ViewModel.Util.TrocaCor(edtMarca, SimNao);
            global::ViewModel.Util.TrocaCor(cbxEmbalagem, SimNao);
            global::ViewModel.Util.TrocaCor(edtPesoLiquido, SimNao);
            global::ViewModel.Util.TrocaCor(edtPesoBruto, SimNao);
            global::ViewModel.Util.TrocaCor(edtNumVolume, SimNao);

            edtQtdVolume.IsReadOnly = !SimNao;
            edtPesoBruto.IsReadOnly = !SimNao;
            edtMarca.IsReadOnly = !SimNao;
            cbxEmbalagem.IsEnabled = SimNao;
            edtPesoLiquido.IsReadOnly = !SimNao;
            edtPesoBruto.IsReadOnly = !SimNao;
            edtNumVolume.IsReadOnly = !SimNao;

            if (SimNao) {
                imgAddVolume.Tag = "D";
                imgEditarVolume.Tag = "D";
                imgOkVolume.Tag = "A";
            }
        }

        /// <summary>
        /// Checks only the packaging combo; the numeric fields rely on their KeyDown and LostFocus
        /// filters. On failure it shows the message and opens the dropdown so the user can pick a
        /// unit.
        /// </summary>
        private bool ValidaVolumes() {
            ViewModel.classUnidade classVol = cbxEmbalagem.SelectedItem as ViewModel.classUnidade;
            if (classVol == null) {
                System.Windows.MessageBox.Show("O Campo Embalagem é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                cbxEmbalagem.IsDropDownOpen = true;
                return false;
            } else {
                return true;
            }
        }
    }
}
