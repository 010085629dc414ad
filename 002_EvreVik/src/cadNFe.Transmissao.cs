/*
 * Handles the NF-e screen's volume rows, referenced-key list and the whole transmission flow.
 * btnEnvNFeSefaz recalculates totals and may add a no-charge title. It then calls GeraArquivoXML,
 * which uses ValidaInformacoes, assigns number and key, and writes the signed XML, and then
 * transmits through an EnvioXML kept in the tx field. A DispatcherTimer then polls
 * dispatcherTimer_Tick. On success that handler marks the note transmitted, posts stock,
 * reservation, commission and boleto updates to the UI dispatcher, and opens the e-mail dialog. On
 * failure it fills ListaErros, which myErros displays.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using Selects;
using Npgsql;
using NpgsqlTypes;
using FastReport;
using Newtonsoft.Json;
using System.Xml.Serialization;
using EvreVik;
using EvreVik.NFe;
using EvreVik.ViewModel;
using System.Threading.Tasks;
using EvreVik.ApiBoletos;

namespace EvreVik
{
    public partial class cadNFe : Window
    {
        /// <summary>
        /// Inserts one volume row for the current id_nfe from the edit fields. It then mirrors the
        /// row into sVolume.ListNFeVolumes and selects it in GridVolumes. Returns false without
        /// touching the database when no packaging unit is selected in cbxEmbalagem.
        /// </summary>
        async Task<bool> InsertVolume()
        {
            if (cbxEmbalagem.SelectedItem is classUnidade uItem)
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))//insere
                {
                    Conex1.Open();
                    string INSERT = "insert into nfe_volume (id_nfe, qvol, especie, sigla, marca, num_vol, peso_liq, peso_bruto) values (@id_nfe, @qvol, @especie, @sigla, @marca, @num_vol, @peso_liq, @peso_bruto ) ";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_nfe", id_nfe);
                        pgCom.Parameters.AddWithValue("qvol", Aux.StringToInt(edtQtdVolume.Text));
                        pgCom.Parameters.AddWithValue("especie", uItem.descricao);
                        pgCom.Parameters.AddWithValue("sigla", uItem.sigla);
                        // A blank or whitespace-only brand is stored as SQL NULL, while the
                        // in-memory copy built after the insert keeps the trimmed empty string.
                        // Number of volumes follows the same rule.
                        if (!edtMarca.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("marca", edtMarca.Text.Trim());
                        else
                            pgCom.Parameters.AddWithValue("marca", DBNull.Value);
                        if (!edtNumVolume.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("num_vol", edtNumVolume.Text.Trim());
                        else
                            pgCom.Parameters.AddWithValue("num_vol", DBNull.Value);
                        pgCom.Parameters.AddWithValue("peso_liq", Aux.ConverterParaDecimal(edtPesoLiquido.Text));
                        pgCom.Parameters.AddWithValue("peso_bruto", Aux.ConverterParaDecimal(edtPesoBruto.Text));
                        try
                        {
                            pgCom.ExecuteNonQuery();
                            // The id returned by BuscaMaxId is taken as the id of the row just
                            // inserted. It is the only link between the new database row and the
                            // grid item selected below.
                            int id_volume = sVolume.BuscaMaxId(SharedVariables.apps.StrConn);
                            // The list can still be null on a note with no volumes loaded, so it
                            // is created here before the first Add.
                            if (sVolume.ListNFeVolumes == null)
                                sVolume.ListNFeVolumes = new ObservableCollection<ClassNFeVolume>();

                            sVolume.ListNFeVolumes.Add(new ClassNFeVolume(id_volume, id_nfe, Aux.StringToInt(edtQtdVolume.Text), uItem.descricao, uItem.sigla, edtMarca.Text.Trim(), edtNumVolume.Text.Trim(), Aux.ConverterParaDecimal(edtPesoLiquido.Text), Aux.ConverterParaDecimal(edtPesoBruto.Text)));

                            // Refresh runs before ItemsSource is checked. On the very first volume
                            // the grid gets the collection bound afterwards, so it is the binding
                            // that makes the new row appear.
                            GridVolumes.Items.Refresh();

                            if (GridVolumes.ItemsSource == null)
                                GridVolumes.ItemsSource = sVolume.ListNFeVolumes;

                            // Walks every grid item and selects each one whose id matches
                            // id_volume. With unique ids this selects and scrolls to exactly the
                            // new row.
                            foreach (ClassNFeVolume drv in GridVolumes.ItemsSource)
                            {
                                if (drv.id == id_volume)
                                {
                                    GridVolumes.SelectedItem = drv;
                                    GridVolumes.ScrollIntoView(drv);
                                    GridVolumes.Focus();
                                }
                            }

                            return true;
                        }
                        catch (Exception ex)
                        {
                            // When MessagemErrosPostgres returns true, no message box is shown
                            // here. Either way the method returns false so the caller knows the
                            // insert did not complete.
                            if (Aux.MessagemErrosPostgres(ex.ToString()))
                            {

                            }
                            else
                            {
                                MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                                return false;
                            }
                            return false;
                        }
                    }
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Updates the volume selected in GridVolumes with the values in the edit fields. Both a
        /// selected grid row and a selected packaging unit are required; otherwise it returns false
        /// and nothing is written.
        /// </summary>
        async Task<bool> EditarVolume()
        {
            if (GridVolumes.SelectedItem is ClassNFeVolume item)
            {
                if (cbxEmbalagem.SelectedItem is classUnidade uItem)
                {
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))//update
                    {
                        Conex1.Open();
                        string INSERT = "update nfe_volume set qvol = @qvol, especie = @especie, sigla = @sigla, marca =  @marca, num_vol = @num_vol, peso_liq = @peso_liq, peso_bruto = @peso_bruto where id=@id;";
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("id", item.id);
                            pgCom.Parameters.AddWithValue("qvol", Aux.StringToInt(edtQtdVolume.Text));
                            pgCom.Parameters.AddWithValue("especie", uItem.descricao);
                            pgCom.Parameters.AddWithValue("sigla", uItem.sigla);
                            // Same blank-to-NULL rule as InsertVolume for brand and volume number.
                            // The in-memory item still receives the trimmed empty string.
                            if (!edtMarca.Text.Trim().Equals(""))
                                pgCom.Parameters.AddWithValue("marca", edtMarca.Text.Trim());
                            else
                                pgCom.Parameters.AddWithValue("marca", DBNull.Value);
                            if (!edtNumVolume.Text.Trim().Equals(""))
                                pgCom.Parameters.AddWithValue("num_vol", edtNumVolume.Text.Trim());
                            else
                                pgCom.Parameters.AddWithValue("num_vol", DBNull.Value);
                            pgCom.Parameters.AddWithValue("peso_liq", Aux.ConverterParaDecimal(edtPesoLiquido.Text));
                            pgCom.Parameters.AddWithValue("peso_bruto", Aux.ConverterParaDecimal(edtPesoBruto.Text));
                            try
                            {
                                pgCom.ExecuteNonQuery();

                                // Every item in sVolume.ListNFeVolumes with the edited id is
                                // patched in place after the database update succeeds. The grid
                                // then refreshes from the same objects instead of reloading.
                                foreach (var c in sVolume.ListNFeVolumes.Where(x => x.id == item.id))
                                {
                                    c.qvol = Aux.StringToInt(edtQtdVolume.Text);
                                    c.especie = uItem.descricao;
                                    c.sigla = uItem.sigla;
                                    c.marca = edtMarca.Text.Trim();
                                    c.num_vol = edtNumVolume.Text.Trim();
                                    c.peso_liq = Aux.ConverterParaDecimal(edtPesoLiquido.Text);
                                    c.peso_bruto = Aux.ConverterParaDecimal(edtPesoBruto.Text);
                                }
                                GridVolumes.Items.Refresh();

                                // Reselects the edited row after the refresh so focus and scroll
                                // position stay on it.
                                foreach (ClassNFeVolume drv in GridVolumes.ItemsSource)
                                {
                                    if (drv.id == item.id)
                                    {
                                        GridVolumes.SelectedItem = drv;
                                        GridVolumes.ScrollIntoView(drv);
                                        GridVolumes.Focus();
                                    }
                                }

                                return true;
                            }
                            catch (Exception ex)
                            {
                                // Error handling matches InsertVolume: a message box appears only
                                // when MessagemErrosPostgres returns false, and every failure path
                                // returns false.
                                if (Aux.MessagemErrosPostgres(ex.ToString()))
                                {

                                }
                                else
                                {
                                    MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                                    return false;
                                }
                                return false;
                            }
                        }
                    }
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Toggles the referenced-keys panel. The tab handlers below only ever collapse it.
        /// </summary>
        private void btnShowListaChave_Click(object sender, RoutedEventArgs e)
        {
            if (OpenListaChave.IsVisible)
                OpenListaChave.Visibility = Visibility.Collapsed;
            else
                OpenListaChave.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Deletes one referenced key from the note. The key comes from the DataContext of the
        /// clicked row button. Nothing happens while imgOk's Tag is "D".
        /// </summary>
        private async void btnExcluirChave_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D"))
                return;

            Button button = (Button)sender;
            ClassChaveReferenciada item = button.DataContext as ClassChaveReferenciada;

            // The key id is concatenated into the SQL text as a quoted literal.
            string Delete = "delete from nfe_referenciada where id ='" + item.id.ToString() + "';";
            if (await Update.ExcSql(SharedVariables.apps.StrConn, Delete))
            {
                // After a successful delete the list is reloaded from the database for the same
                // note. That reload replaces the ItemsSource rather than removing the row locally.
                myListChaves.ItemsSource = await sAuxNFe.BuscaChavesReferenciadas(SharedVariables.apps.StrConn, item.id_nfe);

                // The search box then shows the first remaining key, or becomes empty when none
                // are left. The foreach with break only reads the first element.
                if (sAuxNFe.ListChaveRef.Count.Equals(0))
                    edtPesqChave.Text = "";
                else
                    foreach (ClassChaveReferenciada c in sAuxNFe.ListChaveRef)
                    {
                        edtPesqChave.Text = c.chave_nfe;
                        break;
                    }
                myListChaves.Items.Refresh();
            }
        }

        /// <summary>
        /// Changing product tabs hides the referenced-keys panel if it is open.
        /// </summary>
        private void TabControlPoduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OpenListaChave.IsVisible)
                OpenListaChave.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Any left click on the tab control also hides the panel, before the click is processed.
        /// </summary>
        private void TabControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OpenListaChave.IsVisible)
                OpenListaChave.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Copies the selected referenced key into the search box. It is ignored while imgOk's Tag
        /// is "D" or when the selection is cleared, which makes SelectedItem null.
        /// </summary>
        private void myListChaves_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (imgOk.Tag.Equals("D"))
                return;

            ClassChaveReferenciada a = myListChaves.SelectedItem as ClassChaveReferenciada;
            if (a == null) return;
            edtPesqChave.Text = a.chave_nfe;
        }

        /// <summary>
        /// Polling handler armed by btnEnvNFeSefaz every 10 seconds. It stops the timer on its
        /// first run, so it makes one attempt to read the SEFAZ return per transmission. If no note
        /// is selected it returns before Stop, and the timer keeps ticking.
        /// </summary>
        async void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (!(GridNFe.SelectedItem is classNFeCabecalho xItem))
                return;
            dispatcherTimer.Stop();

            // TemPagamento ends true only when duplicates exist and none has payment method "90".
            // For example, duplicates with methods "15" and "90" give false, and an empty or null
            // list also gives false.
            bool TemPagamento = true;

            if (s_Duplicata.ListDuplicataNFe != null && s_Duplicata.ListDuplicataNFe.Count > 0)
            {
                foreach (ClassDuplicataNFe item in s_Duplicata.ListDuplicataNFe)
                {
                    if (item.metodpag_nfe.Equals("90"))
                        TemPagamento = false;
                }
            }
            else
                TemPagamento = false;

            // tx is the EnvioXML instance created by btnEnvNFeSefaz. Its Erros list is read in the
            // else branch when the return is not accepted.
            if (await tx.RetornoDaSefaz(SharedVariables.apps.CasasDecimal, SharedVariables.apps.id_user, TemPagamento))//Verifica o XML de envio
            {
                // On acceptance the action tags are set to "D" and the grid row becomes status
                // "T". The reservation flag is cleared in memory, and the status field shows
                // "Transmitida".
                imgEnv.Tag = "D";
                imgEditar.Tag = "D";
                xItem.status = "T";
                xItem.img = "/Icons;component/Imagens_16x16/nfe_16x16.png";
                xItem.num_reserv = false;
                imgSituacao.Tag = "T";
                GridNFe.Items.Refresh();
                edtSituacao.Text = "Transmitida";
                imgRetirada.Tag = "D";
                imgEntrega.Tag = "D";

                CarregaProgresBar.Visibility = Visibility.Collapsed;

                // The background thread only queues the lambda on Application.Current.Dispatcher.
                // So the stock, reservation, commission and boleto work actually runs on the UI
                // thread. That is why it can read cbxTipoNf and edtCFOPCod directly. The work runs
                // whenever the dispatcher reaches it, independently of the e-mail dialog opened
                // below.
                new Thread(() =>
                {
                    System.Threading.Thread.CurrentThread.IsBackground = true; //do not keep the thread alive!!
                    Application.Current.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new Action(async () =>
                        {
                            foreach (classNFeProduto p in s_NfeProduto.ListProduto)
                            {
                                // Note type index 1 posts an "S" movement per product, except when
                                // the CFOP field holds one of the four listed codes. Index 0 posts
                                // an "E" movement with the product's ax_padrao. Any other index
                                // moves no stock.
                                if (cbxTipoNf.SelectedIndex.Equals(1))//Saida BAIXA DO ESTOQUE
                                {
                                    if (!edtCFOPCod.Text.Trim().Equals("5922") && !edtCFOPCod.Text.Trim().Equals("6922") &&
                                         !edtCFOPCod.Text.Trim().Equals("5929") && !edtCFOPCod.Text.Trim().Equals("6929"))
                                    {
                                        await eIEstoq.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", p.id_prod, p.qtd, 4, "ID NFe " + p.id_nfe.ToString() + " MOV. DE ESTOQUE NFE FINALIZADA", SharedVariables.apps.id_user, "NFE", p.id_nfe);
                                    }

                                    //ADICIONA E BAIXA O PRODUTO DO PRODUTO DE TERCEIROS
                                    int id_clifor_nf_entrada = await s_NfeCab_E.SelectIdClifor(SharedVariables.apps.StrConn, p.id_prod_nfe_entrada);
                                    // Third-party stock is moved only when the product's entry
                                    // note resolves to a client or supplier id above zero. The
                                    // product's CFOP must also appear in ListEstoqueCFOP with
                                    // tipo_cfop "S".
                                    if (id_clifor_nf_entrada > 0)
                                    {
                                        if (sEstoqTerc.ListEstoqueCFOP.Where(x => x.cfop == p.cfop_nfe && x.tipo_cfop.Equals("S")).Count() > 0)
                                            await sEstoqTerc.MoveParaEstoqueDeTerceiros(0, id_clifor_nf_entrada, p.id_prod, p.qtd, p.unid, "S", p.id_prod_nfe_entrada, p.id_nfe);
                                    }

                                    // Runs for every product on an output note, whether or not the
                                    // CFOP excluded the regular stock movement above.
                                    await rast.BaixaProdRastro(SharedVariables.apps.StrConn, p.id_prod, p.qtd);
                                }
                                else if (cbxTipoNf.SelectedIndex.Equals(0))//Entrada ADICIONA NO ESTOQUE
                                {
                                    await eIEstoq.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", p.id_prod, p.qtd, p.ax_padrao, "ID NFe " + p.id_nfe.ToString() + " MOV. DE ESTOQUE NFE FINALIZADA", SharedVariables.apps.id_user, "NFE", p.id_nfe);
                                }
                            }

                            // Zeroes every reserved-stock row of this note once the note is
                            // accepted.
                            await Update.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = '0' where id_nfe ='" + id_nfe.ToString() + "';");

                            // Representative commission is saved for every finality except "1.1",
                            // "1.2" and "1.3".
                            if (!xItem.fin_nfe.Equals("1.1") && !xItem.fin_nfe.Equals("1.2") && !xItem.fin_nfe.Equals("1.3"))
                                await SalvaComicaoRepresentante();                            

                            foreach (var c in s_NfeProduto.ListProduto.Where(x => x.id_prod_nfe_entrada > 0))
                            {
                                // For products that came from an entry note, subtracts the issued
                                // quantity from qtd_aux_falcon on that entry item, clamped at 0.
                                // ReplaceVirgula is applied to the quantity text before it goes
                                // into the SQL. For example, 10 available minus 12 issued stores
                                // 0.
                                await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_imp_produto set qtd_aux_falcon = (case when (qtd_aux_falcon - '" + Aux.ReplaceVirgula(c.qtd.ToString()) + "') < 0 THEN 0 else (qtd_aux_falcon - '" + Aux.ReplaceVirgula(c.qtd.ToString()) + "') end) where id ='" + c.id_prod_nfe_entrada.ToString() + "';");
                            }

                            try
                            {
                                bool GerarBoleto = false;
                                int idnfe = 0;
                                int id_clifor = 0;
                                CriaBoleto b = new CriaBoleto();
                                // Only duplicates flagged nfe_pode_gerar_boleto with method "15"
                                // are handled. When several match, the last one decides
                                // GerarBoleto, idnfe and id_clifor. Each of them is marked
                                // gerou_boleto 'T' and boleto_aceito 'AG' before any boleto
                                // exists.
                                foreach (ClassDuplicataNFe item in s_Duplicata.ListDuplicataNFe.Where(x => x.nfe_pode_gerar_boleto))
                                {
                                    if (item.metodpag_nfe.Equals("15"))
                                    {
                                        GerarBoleto = await s_Duplicata.BoletoHomologado(SharedVariables.apps.StrConn, item.cod_banco);
                                        idnfe = item.id_nf;
                                        id_clifor = item.id_clifor;

                                        #region Jogando um valor provisorio na tabela nfe_duplicata
                                        await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set gerou_boleto='T', boleto_aceito='AG' where id ='" + item.id.ToString() + "';");
                                        #endregion
                                    }
                                }

                                // Stamps every product of the note with the data_saida set when
                                // the key was generated in GeraArquivoXML.
                                await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_produtos set data_saida='" + Aux.FormatData_MMddyyyy(data_saida) + "' where id_nfe ='" + id_nfe.ToString() + "';");

                                // A single boleto is requested for the last matching note and
                                // client, and only if BoletoHomologado returned true for that
                                // duplicate's bank. Exceptions in this block are sent by e-mail
                                // instead of being shown.
                                if (GerarBoleto)
                                {
                                    bool Result = await b.Boleto(idnfe, id_clifor, "NFe");//Gera o boleto
                                }
                            }
                            catch (Exception ex)
                            {
                                email.EnviaErro("Gera Boleto NFe", ex.ToString());
                            }
                        })
                    );
                }).Start();

                //ENVIA EMAIL PARA O DESTINATARIO DA NOTA
                string EmailDestinatario = xItem.dest_email;
                // The e-mail dialog is modal and owned by this window's owner. It receives the
                // recipient id, note id and the recipient address from the grid row.
                EmailEnvio envio_email = new EmailEnvio() { Owner = Owner };
                await envio_email.PassaIdOrdem(xItem.id_destinatario, xItem.id, EmailDestinatario, "NFe");
                if (envio_email.ShowDialog() == true)
                { }
            }
            else//Verifica o XML de Retorno de erro Envio
            {
                // Rejected or not-yet-accepted return: each SEFAZ error is copied into ListaErros,
                // with two cases rewritten.
                CarregaProgresBar.Visibility = Visibility.Collapsed;

                foreach (classListaErroNFe c in tx.Erros)
                {
                    // Errors whose text contains "732" are replaced by a presencial-operation
                    // message, but only when the note's state (Sigla) differs from the issuer's
                    // state. The entry is tagged "TipoOperacao".
                    if (c.desc_erro.Contains("732") && !Sigla.Equals(SharedVariables.apps.MeuEstado))
                    {
                        string Erro = "Você esta fazendo uma Nota para outro estado porém o Cliente esta definido como Operação Presencial!";
                        ListaErros.Add(new classListaErroNFe(c.img_erro, c.desc_redu_erro + " 732", Erro, "TipoOperacao", 0));
                    }
                    else if (c.desc_erro.Contains("539") && c.desc_erro.Contains("Duplicidade de NF-e"))
                    {
                        // An error containing "539" and "Duplicidade de NF-e" is not listed.
                        // Instead the key is cleared on screen, in the grid item and in
                        // nfe_cabecalho, so the next GeraArquivoXML run builds a new one.
                        edtChave.Text = "";
                        xItem.chave_nfe = "";
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set chave_nfe = NULL WHERE id = '" + xItem.id.ToString() + "';");
                    }
                    else
                        ListaErros.Add(new classListaErroNFe(c.img_erro, c.desc_redu_erro, c.desc_erro, c.tag, c.id_prod));
                }
                myErros.ItemsSource = ListaErros;
            }
        }

        /// <summary>
        /// Entry point of transmission for the note selected in GridNFe. The steps run in this
        /// order: totals, optional no-charge title, certificate check, key and signed XML, send,
        /// then the return poll. Each failing step calls Progress(false) and stops the chain.
        /// </summary>
        private async void btnEnvNFeSefaz()
        {
            if (!(GridNFe.SelectedItem is classNFeCabecalho xItem))
                return;                        

            #region CALCULA O TOTAL DA FATURA
            await RecalculaTotais();
            #endregion

            // A no-charge title is considered only when the note has no duplicates at all.
            if ((s_Duplicata.ListDuplicataNFe == null || s_Duplicata.ListDuplicataNFe.Count == 0))
            {
                bool GerarTituloSemCobranca = false;
                string TipoNota = "";
                if (cbxTipoFinalidade.SelectedIndex > -1)
                    TipoNota = cbxTipoFinalidade.Text.Split(new char[] { '-' })[0].Trim();

                // GerarTituloSemCobranca ends true only when every product has CFOP 5902 or 5903,
                // or the finality index is 5. The first product failing the test breaks the loop
                // with false. An empty product list also leaves it false.
                foreach (classNFeProduto p in s_NfeProduto.ListProduto)
                {
                    if (p.cfop_nfe == 5902 || p.cfop_nfe == 5903 || cbxTipoFinalidade.SelectedIndex == 5)
                    {
                        GerarTituloSemCobranca = true;
                    }
                    else
                    {
                        GerarTituloSemCobranca = false;
                        break;
                    }
                }

                if (GerarTituloSemCobranca)
                {
                    await InsertTituloSemPagamento();
                }
            }

            if (string.IsNullOrEmpty(SharedVariables.apps.CaminhoCertificado))
            {
                MessageBox.Show("Você ainda não tem um certificado Digital configurado para poder enviar uma NFe para SEFAZ!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                Progress(false);
                return;
            }

            // GeraArquivoXML validates the note, assigns number and key, persists them and writes
            // the signed XML. A false result means nothing was sent.
            if (!await GeraArquivoXML())//Gera/Assina o XML
            {
                Progress(false);
                return;
            }

            // A fresh EnvioXML replaces the previous one, so the tick handler reads the errors and
            // return of this attempt only.
            tx = new EnvioXML();
            if (!await tx.TransmiteXML(SharedVariables.apps.StrConn, xItem.id, SharedVariables.apps.CaminhoCertificado, SharedVariables.apps.SenhaCertificado, PathMeusDocumentos))//Envia para SEFAZ a NFe
            {
                Progress(false);
                #region MENSAGENS DE ERRO
                // Transmission errors are appended to ListaErros, which ValidaInformacoes
                // recreated during GeraArquivoXML.
                foreach (classListaErroNFe c in tx.Erros)
                {
                    ListaErros.Add(new classListaErroNFe(c.img_erro, c.desc_redu_erro, c.desc_erro, c.tag, c.id_prod));
                }
                myErros.ItemsSource = ListaErros;
                #endregion
                classNFeCabecalho cab = GridNFe.SelectedItem as classNFeCabecalho;
                if (cab != null)
                {
                    // A failed send marks the note with status 'E' in the database and in the grid
                    // row.
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set status ='E' where id ='" + id_nfe.ToString() + "'");
                    cab.status = "E";
                    GridNFe.Items.Refresh();
                }
                return;
            }

            #region ESPERA O RETORNO DO SEFAZ
            // Any timer from an earlier send is stopped and replaced. This keeps a single tick
            // handler polling at 10-second intervals.
            dispatcherTimer?.Stop();
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 10);
            dispatcherTimer.Start();
            #endregion            
        }

        /// <summary>
        /// Gera a chave, buscando o numero de sequencia da nota, e gera o XML assinado
        /// </summary>
        async Task<bool> GeraArquivoXML()
        {
            // Needs a selected note, and validation must pass before a key is generated.
            if (!(GridNFe.SelectedItem is classNFeCabecalho c))
                return false;

            if (await ValidaInformacoes())
            {
                #region Gera Chave NFe
                bool Atualiza;
                // The loop repeats only when the header update hits the nfe_cabecalho_num_nfe_key
                // constraint in homologation (tpamb 2). That continue re-reads the sequence and
                // rebuilds the key. Every other path ends at a break or return.
                while(true)
                {
                    string Chave = "";
                    string UPDATE = "";

                    uint nfe_num_seq = 0;
                    int serie = 0;

                    if (!c.num_reserv)
                    {
                        // A new number is fetched when the note has no key yet, or when it was
                        // keyed for homologation (row tpamb 2) but the screen is in production
                        // (tpamb 1). In that second case the row is switched to production, status
                        // "D", and editing is re-enabled.
                        if (string.IsNullOrEmpty(c.chave_nfe) || (c.tpamb == 2 && tpamb == 1))
                        {
                            #region Correção do se for NFe para Homologaçâo e MOSTRAR no botão de envio para Produção
                            if (c.tpamb == 2 && tpamb == 1)
                            {
                                c.tpamb = 1;
                                c.status = "D";
                                GridNFe.Items.Refresh();
                                imgEditar.Tag = "A";
                            }
                            #endregion

                            //Busca o numero de autorizações para poder gerar o numero da nota.
                            if (tpamb == 1)//Producao
                            {
                                await s_NumerosNFE.SelectNumSeqNFe(StrConn, "55");
                                // When the sequence query returns several rows, the last one wins.
                                // When it returns none, number and series stay 0.
                                foreach (classNumNFe n in s_NumerosNFE.ListNumerosSeqNFe)
                                {
                                    nfe_num_seq = n.nfe_num_seq;
                                    serie = n.serie;
                                }
                            }
                            else if (tpamb == 2)//Homologação
                            {
                                await s_NumerosNFE.SelectNumSeqNFeHomo(StrConn, "55");
                                foreach (classNumNFe n in s_NumerosNFE.ListNumerosSeqNFeHomo)
                                {
                                    nfe_num_seq = n.nfe_num_seq;
                                    serie = n.serie;
                                }
                            }

                            c.num_nfe = nfe_num_seq;
                            edtNNFiscal.Text = nfe_num_seq.ToString();
                            edtNSerie.Text = serie.ToString();
                            data_emissao = System.DateTime.Now;
                            data_saida = System.DateTime.Now;
                            c.data_emissao = data_emissao;
                            c.data_saida = data_saida;
                            Chave = CalcChave();
                            edtChave.Text = Chave;
                        }
                    }
                    else
                    {
                        // A note with a reserved number keeps its number and series. Only the
                        // dates are reset to now and the key recalculated when the key is missing
                        // or the environment changed.
                        if (string.IsNullOrEmpty(c.chave_nfe) || (c.tpamb == 2 && tpamb == 1))
                        {
                            data_emissao = System.DateTime.Now;
                            data_saida = System.DateTime.Now;
                            c.data_emissao = data_emissao;
                            c.data_saida = data_saida;
                            Chave = CalcChave();
                            edtChave.Text = Chave;
                        }
                    }
                    #endregion

                    // Reloads the note's duplicates and renumbers each one as note number plus the
                    // part after the first hyphen. For example, ndup "0-2" with note 1534 becomes
                    // "1534-2". This expects every ndup to contain a hyphen.
                    await s_Duplicata.BuscaDuplicataNFe(StrConn, id_nfe, c.id_destinatario, "NFE");
                    foreach (ClassDuplicataNFe item in s_Duplicata.ListDuplicataNFe)
                    {
                        string[] NumDup = item.ndup.Split(new char[] { '-' });
                        string ndupNovo = edtNNFiscal.Text.Trim() + "-" + NumDup[1];
                        try
                        {
                            using (NpgsqlConnection ConexDup = new NpgsqlConnection(SharedVariables.apps.StrConn))
                            {
                                ConexDup.Open();
                                using (NpgsqlCommand cmdDup = new NpgsqlCommand("update nfe_duplicata set ndup =@ndup where id=@id", ConexDup))
                                {
                                    AdicionaParametro(cmdDup, "ndup", ndupNovo);
                                    AdicionaParametro(cmdDup, "id", item.id.ToString());
                                    await cmdDup.ExecuteNonQueryAsync();
                                }
                            }
                        }
                        catch (Exception exDup)
                        {
                            // A failed duplicate update is e-mailed and the loop continues with
                            // the remaining duplicates.
                            email.EnviaErro("ERRO AO TENTAR GERAR UMA NFE", exDup.ToString());
                        }
                    }

                    #region Gera a chave caso ela não exista
                    // Any non-empty key is recalculated once more here, after the duplicates were
                    // renumbered. Only an empty key aborts the method.
                    if (!edtChave.Text.Equals(""))
                    {
                        Chave = CalcChave();
                        edtChave.Text = Chave;
                    }

                    if (edtChave.Text.Trim().Equals(""))
                    {
                        return false;
                    }

                    if (id_nfe == 0)
                        return false;
                    #endregion

                    Atualiza = false;
                    // In the web version the header goes to the service as JSON, and the loop ends
                    // without the direct database update or the duplicate-number retry.
                    if (SharedVariables.apps.VersaoWeb)
                    {
                        string JSon = CriaJSonUpdateCab();
                        Atualiza = await wNFe.UpdateNFeCabChave(JSon);

                        break;
                    }
                    #region UPDATE
                    // Persists number, series, key, the 44th key character as c_dv, dates and
                    // environment. cobr_nfat receives the note number. Every value is passed as
                    // text through AdicionaParametro.
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                    {
                        Conex1.Open();
                        UPDATE = "update nfe_cabecalho set num_nfe=@num_nfe, serie =@serie, chave_nfe = @chave_nfe, c_dv = @c_dv, cobr_nfat =@cobr_nfat, data_emissao =@data_emissao, data_saida =@data_saida, tpamb =@tpamb where id =@id";
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                        {
                            AdicionaParametro(pgCom, "num_nfe", edtNNFiscal.Text.Trim());
                            AdicionaParametro(pgCom, "serie", edtNSerie.Text.Trim());
                            AdicionaParametro(pgCom, "chave_nfe", edtChave.Text.Trim());
                            AdicionaParametro(pgCom, "c_dv", edtChave.Text.Trim().Substring(43, 1));
                            AdicionaParametro(pgCom, "cobr_nfat", edtNNFiscal.Text.Trim());
                            AdicionaParametro(pgCom, "data_emissao", Aux.FormatData_MMddyyyy(data_emissao));
                            AdicionaParametro(pgCom, "data_saida", Aux.FormatData_MMddyyyy(data_saida));
                            AdicionaParametro(pgCom, "tpamb", tpamb.ToString());
                            AdicionaParametro(pgCom, "id", id_nfe.ToString());
                            try
                            {
                                pgCom.ExecuteNonQuery();
                                Atualiza = true;
                            }
                            catch (Exception ex)
                            {
                                // A number collision in production, or any other error, is
                                // e-mailed and shown. Atualiza stays false, so the method returns
                                // false after the break.
                                if (ex.Message.Contains("nfe_cabecalho_num_nfe_key") && tpamb == 2)
                                    continue;
                                else
                                {
                                    email.EnviaErro("ERRO AO TENTAR GERAR UMA NFE", ex.ToString());
                                    MessageBox.Show(ex.ToString());
                                }
                            }
                        }
                    }
                    #endregion
                    break;
                }
                // The grid item takes the persisted number, series, key and emission date only
                // after a successful update. Convert.ToUInt32 and ToInt16 parse the text fields
                // written above.
                if(Atualiza)
                {
                    c.num_nfe = Convert.ToUInt32(edtNNFiscal.Text.Trim());
                    c.serie = Convert.ToInt16(edtNSerie.Text.Trim());
                    c.chave_nfe = edtChave.Text.Trim();
                    c.data_emissao = data_emissao;
                }
                else
                    return false;
                #region Gera XML com assinatura
                // The signed XML is saved under PathMeusDocumentos, in a folder named after the
                // recipient's company name with "&" replaced by "E" and "/" by "-". The final 55
                // is the model code, matching the "55" used for the sequence lookup.
                await c_XML.Salva_ArquivoXml_4_0(id_nfe, StrConn, SharedVariables.apps.CaminhoCertificado, SharedVariables.apps.SenhaCertificado, PathMeusDocumentos + c.dest_razao_social.Replace("&", "E").Replace("/", "-") + "\\", 55);
                #endregion
                GridNFe.Items.Refresh();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a named parameter typed NpgsqlDbType.Unknown with a string value. Npgsql sends it
        /// as untyped text, so PostgreSQL infers the column type for numbers and dates.
        /// </summary>
        private static void AdicionaParametro(NpgsqlCommand pgCom, string nome, string valor)
        {
            pgCom.Parameters.Add(new NpgsqlParameter(nome, NpgsqlDbType.Unknown) { Value = valor });
        }

        /// <summary>
        /// Builds by hand a JSON array with one header object whose values are all strings. The
        /// field names match those of the database update in GeraArquivoXML. Any exception, such as
        /// a key shorter than 44 characters, shows a message and returns an empty string.
        /// </summary>
        private string CriaJSonUpdateCab()
        {
            try
            {
                return "[{\"id\":\""+id_nfe.ToString() + "\",\"num_nfe\":\""+edtNNFiscal.Text.Trim() + "\",\"serie\":\""+edtNSerie.Text.Trim() + "\",\"chave_nfe\":\""+edtChave.Text.Trim() + "\",\"c_dv\":\""+edtChave.Text.Trim().Substring(43, 1) + "\",\"cobr_nfat\":\""+edtNNFiscal.Text.Trim() + "\",\"data_emissao\":\""+Aux.FormatData_MMddyyyy(data_emissao) + "\",\"data_saida\":\""+Aux.FormatData_MMddyyyy(data_saida) + "\",\"tpamb\":\""+tpamb.ToString() + "\"}]";
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return "";
        }

        /// <summary>
        /// VALIDA AS INFORMAÇÕES INSERIDAS
        /// </summary>
        /// <returns>TRUE OR FALSE</returns>
        async Task<bool> ValidaInformacoes()
        {
            // Returns true only when the validator yields a null or empty error list.
            bool Retorno = true;

            classNFeCabecalho c = GridNFe.SelectedItem as classNFeCabecalho;
            // ListaErros is replaced on every validation. Errors from earlier attempts are cleared
            // before transmission errors are appended in btnEnvNFeSefaz.
            ListaErros = new ObservableCollection<classListaErroNFe>();

            //VALIDA AS INFORMAÇÕES DA TELA
            ValidacaoXML vXML = new ValidacaoXML();
            // The validator's list becomes both ListaErros and the ItemsSource of myErros, so the
            // user sees the validation problems right away.
            ListaErros = await vXML.ValidaInfoXML(SharedVariables.apps.StrConn, c);
            myErros.ItemsSource = ListaErros;

            if (ListaErros != null && ListaErros.Count > 0)
            {
                Retorno = false;
            }

            return Retorno;
        }

    }
}
