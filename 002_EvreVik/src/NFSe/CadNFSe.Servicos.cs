/*
 * Handles the service side of the NFS-e editing window: the service items, the note totals, the
 * instalments (titulos) and the search and context menus of the note grid. Services picked in a
 * product dialog become nfs_servicos rows, each carrying retention percentages from the central
 * tax list, and the detail dialog opens next. When that dialog closes with true, the item grid is
 * reloaded and RecalculaTotais writes the summed totals into nfs_cabecalho and the on-screen
 * fields. Instalment actions go through cad_titulos dialogs, steered by the two-letter
 * imgAddTitulo.Tag state. The methods share id_nfse, id_nfServico, Habilit and
 * SharedVariables.apps, which must be set before a child dialog opens.
 */
using EvreVik.Produtos;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;
using TextBox = System.Windows.Controls.TextBox;
using Path = System.IO.Path;
using MessageBox = System.Windows.MessageBox;

namespace EvreVik.NFSe
{
    /// <summary>
    /// Interação lógica para CadNFSe.xam
    /// </summary>
    public partial class CadNFSe : Window
    {
        /// <summary>
        /// Opens the product table limited to services and, on confirmation, inserts one
        /// nfs_servicos row for every pair of an entry in app.Produto and a service code listed for
        /// its id_tipo_servico. It then updates the instalment button state and opens the item
        /// detail dialog.
        /// </summary>
        private async void InsertServicoNFSe()
        {
            Tabela_Produto windows = new Tabela_Produto { Owner = this.Owner };
            windows.ApenasServisos();
            windows.btnOk.Visibility = Visibility.Visible;
            windows.ResizeMode = ResizeMode.NoResize;
            if (windows.ShowDialog() == true)
            {

                SharedVariables.apps.id_nfe = id_nfse;
                // The note type is the first character of cbxTipoNf's text, converted to Int16;
                // text "1 - ..." gives 1. An empty text makes Substring throw, and a non-digit
                // first character makes Convert throw.
                SharedVariables.apps.TipoNFe = Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1));
                // Each percentage starts at 0, so a tax type missing from the central list is
                // stored as zero.
                decimal pretinss = 0; decimal pret_ir = 0; decimal pretcofins = 0; decimal pretcsll = 0; decimal pretpispasep = 0;

                await s_CentralImposto.ListaCentralImposto(SharedVariables.apps.StrConn, 0);
                // When a tax type appears more than once in the list, the last entry's percentage
                // is the one kept.
                foreach (classCentralImposto x in s_CentralImposto.ListCentralImposto)
                {
                    switch (x.tipo)
                    {
                        case "INSS": pretinss = x.pecentual; break;
                        case "IR": pret_ir = x.pecentual; break;
                        case "PISPASEP": pretpispasep = x.pecentual; break;
                        case "CSLL": pretcsll = x.pecentual; break;
                        case "COFINS": pretcofins = x.pecentual; break;
                    }
                }

                foreach (global::ViewModel.classProduto p in app.Produto)
                {
                    // Set for each product in turn, so after the loop it holds the last product's
                    // service type.
                    SharedVariables.apps.id_servico = p.id_tipo_servico;

                    await s_CodigosServ.ListaCodigosServicos(SharedVariables.apps.StrConn, "", p.id_tipo_servico);

                    // A service type with two codes yields two rows for the same product, and one
                    // with no codes yields none.
                    foreach (classCodigosServicos c in s_CodigosServ.ListCodigosServicos)
                    {
                        /// inserir itens na nota fiscal
                        var INSERT = "insert into nfs_servicos (id_nfs, id_servico, cserv, clcserv, xserv, utrib, piss, pretinss, pret_ir, pretcofins, pretcsll, pretpispasep, localtributacao, id_prod) values (@id_nfs, @id_servico, @cserv, @clcserv, @xserv, @utrib, @piss, @pretinss, @pret_ir, @pretcofins, @pretcsll, @pretpispasep, @localtributacao, @id_prod );";

                        // The outer catch covers opening the connection. Its return stops every
                        // remaining code and product and skips the tag update and the detail
                        // dialog. The inner catch only reports a failed insert and goes on with
                        // the next code.
                        try
                        {
                            // A new connection is opened for every inserted row.
                            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                            {
                                Conex1.Open();

                                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                                {
                                    pgCom.Parameters.AddWithValue("id_nfs", id_nfse);
                                    pgCom.Parameters.AddWithValue("id_servico", p.id_tipo_servico);
                                    pgCom.Parameters.AddWithValue("cserv", c.cod_atv_municipio);
                                    pgCom.Parameters.AddWithValue("clcserv", c.lei);
                                    pgCom.Parameters.AddWithValue("xserv", p.descricao);
                                    // The unit is always "UN", and localtributacao below is
                                    // emi_cmun for every row.
                                    pgCom.Parameters.AddWithValue("utrib", "UN");
                                    pgCom.Parameters.AddWithValue("piss", c.alicota);
                                    pgCom.Parameters.AddWithValue("pretinss", pretinss);
                                    pgCom.Parameters.AddWithValue("pret_ir", pret_ir);
                                    pgCom.Parameters.AddWithValue("pretcofins", pretcofins);
                                    pgCom.Parameters.AddWithValue("pretcsll", pretcsll);
                                    pgCom.Parameters.AddWithValue("pretpispasep", pretpispasep);
                                    pgCom.Parameters.AddWithValue("localtributacao", emi_cmun);
                                    pgCom.Parameters.AddWithValue("id_prod", p.id_prod);

                                    try
                                    {
                                        pgCom.ExecuteNonQuery();

                                        // The value from SelectMaxID is taken as the new row's id
                                        // and copied to the shared state. After the loops,
                                        // id_nfServico therefore refers to the last inserted row.
                                        id_nfServico = s_NFSeServico.SelectMaxID(SharedVariables.apps.StrConn);

                                        SharedVariables.apps.id_nfServico = id_nfServico;

                                    }
                                    catch (Exception ex)
                                    {

                                        email.EnviaErro("NFSe - GravarServico()", ex.ToString());

                                        MessageBox.Show(ex.ToString());
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Connection failures are reported and the insertion stops.
                            email.EnviaErro("NFSe - GravarServico()", ex.ToString());

                            MessageBox.Show(ex.ToString());
                            return;
                        }
                    }

                }

                // "AA"/"AD" mean no instalments exist yet, and "EA"/"ED" mean some exist.
                if (GridTitulo.Items.Count == 0)
                {
                    // The second letter follows Habilit: "A" when editing is enabled, "D" when it
                    // is not. btnCalcTitulo_Click returns at once for "AD" and "ED".
                    imgAddTitulo.Tag = Habilit ? "AA" : "AD";
                }
                else
                {
                    imgAddTitulo.Tag = Habilit ? "EA" : "ED";
                }

                // AbreDetalheServico replaces id_nfServico with the selected grid row's id when a
                // row is selected. Otherwise the last inserted id is kept.
                AbreDetalheServico();

            }
        }


        /// <summary>
        /// Requires Habilit. Publishes the note id and type, then opens ProdServicos for the
        /// current item. On true it reloads the items, reselects the edited one by id and
        /// recalculates the note totals.
        /// </summary>
        private void AbreDetalheServico()
        {

            if (!Habilit)
            {
                MessageBox.Show("Para abrir o detalhe deste item você precisa antes clicar no botão editar.", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            classListServicos x = GridServicos.SelectedItem as classListServicos;
            if (x != null)
            {
                // With no selection, id_nfServico keeps whatever a previous step stored, such as
                // the last inserted row from InsertServicoNFSe.
                id_nfServico = x.id;
            }

            SharedVariables.apps.id_nfse = id_nfse;
            // Same first-character rule as in InsertServicoNFSe; an empty cbxTipoNf text throws
            // here.
            SharedVariables.apps.TipoNFe = Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1));

            ProdServicos s = new ProdServicos(emi_crt) { Owner = this.Owner };

            if (s.ShowDialog() == true)
            {
                GridServicos.ItemsSource = s_NFSeServico.ListaNFSeServ(StrConn, id_nfse, 0);
                // The first row whose id equals id_nfServico is selected, scrolled into view and
                // focused. If no row matches, the selection is left unchanged.
                foreach (classListServicos itemx in GridServicos.ItemsSource)
                {
                    if (itemx.id == id_nfServico)
                    {
                        GridServicos.SelectedItem = itemx;
                        GridServicos.ScrollIntoView(itemx);
                        GridServicos.Focus();
                        break;
                    }
                }

                // Gives GridNFe a selected header, because RecalculaTotais reads
                // GridNFe.SelectedItem. The check counts s_clifor.ListClifor, not the grid's own
                // items.
                if (GridNFe.SelectedItem == null && s_clifor.ListClifor.Count > 0)
                {
                    GridNFe.SelectedIndex = 0;
                }

                RecalculaTotais();
            }
            else
            {
                //ok and cancelar
            }
        }

        /// <summary>
        /// Reads the totals for the selected header from s_NFSeServico.TotaisNFSe and copies them
        /// into the header object, the screen fields and one update of nfs_cabecalho.
        /// </summary>
        private void RecalculaTotais()
        {
            classListNFSCab x = GridNFe.SelectedItem as classListNFSCab;

            try
            {
                using (NpgsqlConnection Conn = new NpgsqlConnection(StrConn))
                {
                    Conn.Open();

                    string SQL = "";
                    classTotaisNFSe totais = null;
                    // Every iteration overwrites the SQL, the object fields and the screen, so
                    // when several totals rows come back, the last one wins.
                    foreach (classTotaisNFSe item in s_NFSeServico.TotaisNFSe(SharedVariables.apps.StrConn, x.id))
                    {
                        SQL = " update nfs_cabecalho set vserv = @vserv, vredbccivil = 0, vdesc = @vdesc, vtnf = @vserv, vtliq = @vtliq" +
                       ", totalaproxtrib = @totalaproxtrib, vret_ir = @vret_ir" +
                       ", vret_pispasep = @vret_pispasep, vret_cofins = @vret_cofins" +
                       ", vret_csll = @vret_csll, vret_inss = @vret_inss" +
                       ", vbciss = @vbciss, viss = @viss" +
                       ", vbcstiss = @vbcstiss, vstiss = @vstiss" +
                       " where id = @id";
                        // Kept after the loop so that the parameter block below uses the same row
                        // the screen shows.
                        totais = item;

                        x.vserv = item.vserv;
                        x.vredbccivil = 0;
                        x.vdesc = item.vdesc;
                        x.vtnf = item.vserv;
                        // Net value is services minus ISS ST only. For example, vserv 1000 and
                        // vstiss 50 give vtliq 950, and vtliqfaturas is also 950. vtnf stays 1000.
                        x.vtliq = item.vserv - item.vstiss;
                        x.totalaproxtrib = item.totalaproxtribserv;
                        x.vret_ir = item.vret_ir;
                        x.vret_pispasep = item.vretpispasep;
                        x.vret_cofins = item.vretcofins;
                        x.vret_csll = item.vretcsll;
                        x.vret_inss = item.vretinss;
                        x.vbciss = item.vbciss;
                        x.viss = item.viss;
                        x.vbcstiss = item.vbcstiss;
                        x.vstiss = item.vstiss;
                        x.vtliqfaturas = item.vserv - item.vstiss;

                        edtvRedBcCivil.Text = x.vredbccivil.ToString();
                        // Decimal controls receive the value passed through
                        // auxUI.ConverterParaDecimal, while text boxes get ToString directly.
                        edtTDesconto.Value = auxUI.ConverterParaDecimal(x.vdesc.ToString());
                        edtBcISS_ST.Text = x.vbcstiss.ToString();
                        edt_vISS_ST.Value = auxUI.ConverterParaDecimal(x.vstiss.ToString());
                        edtBCvISS.Text = x.vbciss.ToString();
                        edtISS.Value = auxUI.ConverterParaDecimal(x.viss.ToString());
                        edtValTotLiq.Text = x.vtliq.ToString();
                        edtValTotServ.Text = item.vserv.ToString();
                        edtValorOrignal.Text = item.vserv.ToString();
                        edtValTotTributos.Text = item.totalaproxtribserv.ToString();
                        edtValRetPis.Text = x.vret_pispasep.ToString();
                        edtValRetCofins.Text = x.vret_cofins.ToString();
                        edtValRetIR.Text = x.vret_ir.ToString();
                        edtVal_Inss.Text = x.vret_inss.ToString();
                        edtValCSLL.Text = x.vret_csll.ToString();
                        edtValTotNota.Text = x.vtnf.ToString();
                        // edtValLiq holds the net value that TITULO later uses as the default
                        // instalment amount.
                        edtValLiq.Text = x.vtliqfaturas.ToString();
                    }
                    //////////////    ATENÇÃO   ///////////////// 
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(SQL, Conn))
                    {
                        // Parameters are added only when the loop assigned totais, and the update
                        // runs on the connection opened above.
                        if (totais != null)
                        {
                            pgCom.Parameters.AddWithValue("vserv", totais.vserv);
                            pgCom.Parameters.AddWithValue("vdesc", totais.vdesc);
                            pgCom.Parameters.AddWithValue("vtliq", totais.vserv - totais.vstiss);
                            pgCom.Parameters.AddWithValue("totalaproxtrib", totais.totalaproxtribserv);
                            pgCom.Parameters.AddWithValue("vret_ir", totais.vret_ir);
                            pgCom.Parameters.AddWithValue("vret_pispasep", totais.vretpispasep);
                            pgCom.Parameters.AddWithValue("vret_cofins", totais.vretcofins);
                            pgCom.Parameters.AddWithValue("vret_csll", totais.vretcsll);
                            pgCom.Parameters.AddWithValue("vret_inss", totais.vretinss);
                            pgCom.Parameters.AddWithValue("vbciss", totais.vbciss);
                            pgCom.Parameters.AddWithValue("viss", totais.viss);
                            pgCom.Parameters.AddWithValue("vbcstiss", totais.vbcstiss);
                            pgCom.Parameters.AddWithValue("vstiss", totais.vstiss);
                            pgCom.Parameters.AddWithValue("id", x.id);
                        }
                        pgCom.ExecuteNonQuery();
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are reported through email.EnviaErro and shown; nothing is rethrown, so
                // the screen may keep partly updated values.
                email.EnviaErro("NFE - RecalculaTotaisServicos()", ex.ToString());

                MessageBox.Show(ex.ToString());
            }

        }

        private void btnCalcDesctoGeral_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnCalcFrete_Click(object sender, RoutedEventArgs e)
        {
        }

        private void cbxTipFrete_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 2 clears the carrier and the volume and weight fields and disables the
            // transport fields. Setting cbxTrans to -1 also raises cbxTrans_SelectionChanged,
            // which clears the trans_* fields.
            if (cbxTipFrete.SelectedIndex == 2)
            {
                cbxTrans.SelectedIndex = -1;
                edtQtdVolume.Text = "0";
                edtPesoBruto.Text = "0";
                edtPesoLiquido.Text = "0";
                HabiltCamposTransport(false, false);
            }
            else
            {
                // For any other index, the transport fields follow Habilit.
                if (Habilit == false)
                    HabiltCamposTransport(false, false);
                else
                    HabiltCamposTransport(true, true);
            }
        }

        private void btnAtTrans_Click(object sender, RoutedEventArgs e)
        {
        }

        private void edtValorOrignal_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Chooses between editing the existing instalment and creating new ones, based on
        /// imgAddTitulo.Tag. "AD"/"ED" return at once. "EA" with an instalment present opens it for
        /// editing. Otherwise a note id is required and TITULO runs.
        /// </summary>
        private async void btnCalcTitulo_Click(object sender, RoutedEventArgs e)
        {
            classListNFSCab x = GridNFe.SelectedItem as classListNFSCab;
            if (x == null)
                return;

            try
            {
                if (imgAddTitulo.Tag.Equals("ED") || imgAddTitulo.Tag.Equals("AD"))
                    return;

                // Makes sure an instalment is selected when the grid has rows. With an empty grid,
                // SelectedItem stays null and C is null.
                if (GridTitulo.SelectedIndex == -1)
                    GridTitulo.SelectedIndex = 0;

                // C is read from the selection before index 0 is forced below, so a row the user
                // had selected is the one edited.
                classCadastroTitulo C = GridTitulo.SelectedItem as classCadastroTitulo;

                if (imgAddTitulo.Tag.Equals("EA"))
                {
                    GridTitulo.SelectedIndex = 0;

                    if (C != null)
                    {
                        cad_titulos Titulos = new cad_titulos { Owner = this.Owner };

                        // Adding is hidden because the dialog is opened on the existing instalment
                        // C.
                        Titulos.btnAdd.Visibility = Visibility.Collapsed;
                        await Titulos.myTag("REC", C.id_clifor, x.tipo_cadastro);
                        await Titulos.Restaurar(C.id, 0, x.id, 0, 0, 0, C.id_clifor);
                        // The instalment list and button state are refreshed when the dialog
                        // closes with true.
                        if (Titulos.ShowDialog() == true)
                        {
                            // The list is reloaded for this note, the client and "REC". The button
                            // caption and tag are then reset from whether any instalment is left.
                            GridTitulo.ItemsSource = await s_Duplicata.ListaCadTitulo(
                                StrConn, 0, id_nfse, 0, 0, 0, C.id_clifor, "REC");

                            if (s_Duplicata.ListCadTitulo.Count > 0)
                            {
                                txtBtnAdd.Text = "Editar";
                                if (Habilit)
                                    imgAddTitulo.Tag = "EA";
                                else
                                    imgAddTitulo.Tag = "ED";
                            }
                            else
                            {
                                txtBtnAdd.Text = "Add..";
                                if (Habilit)
                                    imgAddTitulo.Tag = "AA";
                                else
                                    imgAddTitulo.Tag = "AD";
                            }
                        }

                        // Renumbering runs whenever refnf is set, whether the dialog returned true
                        // or not. It is passed the note number as a string and the header id.
                        if (!String.IsNullOrEmpty(x.refnf))
                        {
                            RenumeraDuplicata(x.nnfs_e.ToString(), x.id);
                        }
                        return;
                    }
                }

                // Reached for "AA", and for "EA" when no instalment object was found. id_nfse 0
                // means no note is loaded.
                if (id_nfse == 0)
                {
                    MessageBox.Show("Não é possível gerar Duplicatas.\r\n\r\nSelecione uma Nota Fiscal e tente novamente.", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // TITULO is async void and is not awaited, so this catch only sees exceptions
                // thrown before TITULO's first await.
                TITULO();
            }
            catch (Exception ex)
            {
                email.EnviaErro("NFE - btnCalcTitulo_Click()", ex.ToString());

                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Opens cad_titulos in add mode, prefilled from the selected note. When it closes with
        /// true, the instalment grid, button caption and tag are refreshed.
        /// </summary>
        private async void TITULO()
        {
            classListNFSCab x = GridNFe.SelectedItem as classListNFSCab;
            if (x == null)
                return;

            cad_titulos Titulos = new cad_titulos { Owner = this.Owner };
            Titulos.TelaChamado("NFSe");

            Titulos.AddTitulo();
            await Titulos.myTag("REC", x.dest_id, x.tipo_cadastro);
            // The instalment number is nnfs_e when refnf is set, else id_nfse. For example, refnf
            // "X" and nnfs_e 123 give "123", while an empty refnf with id_nfse 45 gives "45".
            if (!String.IsNullOrEmpty(x.refnf))
                Titulos.edtNumTitulo.Text = x.nnfs_e.ToString();
            else
                Titulos.edtNumTitulo.Text = id_nfse.ToString();
            Titulos.edtNumTitulo.IsEnabled = false;

            Titulos.edtNumNF.IsEnabled = false;
            Titulos.edtNumSerieNF.IsEnabled = false;

            // If the observation already has text, " - " plus obs_duplicata is appended. If it is
            // empty, it is set to obs_duplicata.
            if (!String.IsNullOrEmpty(Titulos.edtObs.Text))
                Titulos.edtObs.Text = Titulos.edtObs.Text + " - " + x.obs_duplicata;
            else if (!String.IsNullOrEmpty(Titulos.edtObs.Text) && !Titulos.edtObs.Text.Contains(x.obs_duplicata)) Titulos.edtObs.Text = Titulos.edtObs.Text + " - " + x.obs_duplicata;
            else if (String.IsNullOrEmpty(Titulos.edtObs.Text)) Titulos.edtObs.Text = x.obs_duplicata;

            Titulos.DefineClientePelaNfe(x.dest_id, id_nfse);

            // "D" is the tag value this window gives the dialog's client button once the client
            // has been defined from the note.
            Titulos.imgAddCliente.Tag = "D";

            // The default amount is the net value RecalculaTotais put into edtValLiq, which is
            // vserv minus vstiss.
            decimal Valor = Aux.ConverterParaDecimal(edtValLiq.Text);
            Titulos.edtValPago.Value = Valor;
            if (Titulos.ShowDialog() == true)
            {
                GridTitulo.ItemsSource = await s_Duplicata.ListaCadTitulo(
                StrConn, 0, id_nfse, 0, 0, 0, x.dest_id, "REC");

                // Only the "A" forms of the tag are set here; Habilit is not consulted.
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
            }

            if (!String.IsNullOrEmpty(x.refnf))
            {
                RenumeraDuplicata(x.nnfs_e.ToString(), x.id);
            }
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Refuses to search while InsertOuEdite is non-empty. Otherwise it reloads the
        /// configuration, lists the headers matching edtBusca and rebinds the grid.
        /// </summary>
        private async void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(InsertOuEdite))
            {
                MessageBox.Show("Save seu trabalho para poder fazer uma pesquisa!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            BuscaConfiguracao();

            foreach (var itens in s_NfSeCab.ListaNFSeCab(StrConn, "", edtBusca.Text.Trim()))
            {
                // Applies when the configured ambienteemi is 1, the listed header's is 2 and its
                // status is "T" or "D". The row is reset in memory to status "D" with no number or
                // reference.
                if (ambienteemi == 1 && itens.ambienteemi == 2)
                {
                    if (itens.status == "T" || itens.status == "D")
                    {
                        itens.status = "D";
                        itens.nnfs_e = 0;
                        itens.refnf = "";

                        // The statement has no id filter. Each matching row runs it again, and
                        // each run clears every row whose ambienteemi is 2.
                        await sql.ExcSql(StrConn,
                                 "update nfs_cabecalho set nnfs_e = null, refnf = NULL, status = 'D' WHERE ambienteemi = 2");
                    }
                }
            }
            GridNFe.ItemsSource = s_NfSeCab.ListNFSeCab;

            await Restaurar();

        }

        /// <summary>
        /// Sets each menu image Tag to "A" or "D" for the selected note; mnVisualizarXML_Click
        /// returns when imgMnXML.Tag is "D". Statuses other than T/D/C/E, or manter_no_topo values
        /// other than A/Z, leave the previous tag or header in place.
        /// </summary>
        private void GridNFe_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            classListNFSCab x = GridNFe.SelectedItem as classListNFSCab;
            if (x == null)
                return;

            if (x.status.Equals("T"))
                imgMnCancelaNfe.Tag = "A";
            else if (x.status.Equals("D") || x.status.Equals("C") || x.status.Equals("E"))
                imgMnCancelaNfe.Tag = "D";

            if (String.IsNullOrEmpty(x.refnf.Trim()))
                imgMnXML.Tag = "D";
            else
                imgMnXML.Tag = "A";

            if (x.manter_no_topo.Equals("A"))
                mnSempreNoTopo.Header = "Desmarcar Como Sempre No Topo";
            else if (x.manter_no_topo.Equals("Z"))
                mnSempreNoTopo.Header = "Marcar Como Sempre No Topo";

            PermissoesUsuarios();
        }

        private void GridNFe_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridNFe, e);
        }

        private async void GridNFe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classListNFSCab x = GridNFe.SelectedItem as classListNFSCab;
            if (x != null)
            {
                // The client list for the note's tipo_cadastro is loaded before Restaurar, which
                // runs even when nothing is selected.
                await s_clifor.ListaClifor(StrConn, x.tipo_cadastro, "SEM_BUSCA", "");
            }
            await Restaurar();
        }

        private void GridServicos_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The menu stays suppressed unless a service row is selected. Deleting is offered only
            // when Habilit is true.
            e.Handled = true;

            if (GridServicos.SelectedIndex == -1)
            {

            }
            else
            {
                if (!Habilit)
                {
                    mnExcluir.Visibility = Visibility.Collapsed;
                }
                else
                {
                    mnExcluir.Visibility = Visibility.Visible;
                }

                gridMenu.Visibility = Visibility.Visible;
                e.Handled = false;
            }
        }

        private void GridServicos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Also publishes the row id in SharedVariables.apps before the detail dialog opens.
            classListServicos x = GridServicos.SelectedItem as classListServicos;
            if (x != null)
            {
                id_nfServico = x.id;
                SharedVariables.apps.id_nfServico = id_nfServico;
                AbreDetalheServico();
            }
        }

        private void GridServicos_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridServicos, e);
        }

        private void GridServicos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void GridTitulo_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
            // The instalment menu opens only when a row is selected and editing is enabled.
            if (GridTitulo.SelectedIndex == -1 | !Habilit)
            {
            }
            else
                e.Handled = false;
        }

        private async void GridTitulo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                classListNFSCab x = GridNFe.SelectedItem as classListNFSCab;

                // Acts only with a note selected, Habilit true, a row double-clicked and the tag
                // "EA".
                if (x != null && Habilit && GridTitulo.SelectedIndex > -1)
                {
                    if (imgAddTitulo.Tag.Equals("EA"))
                    {
                        // Index 0 is forced before reading, so the first instalment opens
                        // whichever row was clicked.
                        GridTitulo.SelectedIndex = 0;
                        classCadastroTitulo C = GridTitulo.SelectedItem as classCadastroTitulo;

                        if (C != null)
                        {
                            cad_titulos Titulos = new cad_titulos { Owner = this.Owner };

                            Titulos.btnAdd.Visibility = Visibility.Collapsed;
                            await Titulos.myTag("REC", C.id_clifor, x.tipo_cadastro);
                            await Titulos.Restaurar(C.id, 0, id_nfse, 0, 0, 0, C.id_clifor);
                            // Unlike btnCalcTitulo_Click, a true result only reloads the list; the
                            // button caption, tag and renumbering are not touched.
                            if (Titulos.ShowDialog() == true)
                            {
                                GridTitulo.ItemsSource = await s_Duplicata.ListaCadTitulo(
                            StrConn, 0, id_nfse, 0, 0, 0, C.id_clifor, "REC");
                            }

                        }
                    }



                }

            }
            catch (Exception ex)
            {
                email.EnviaErro("NFSE - GridTitulo_MouseDoubleClick()", ex.ToString());

                System.Windows.MessageBox.Show("Houve ao Gerar parcela dos Titulos: " + ex.ToString(), "PRIRORA - Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }

        private void GridTitulo_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridTitulo, e);
        }

        private void mnVisualizarXML_Click(object sender, RoutedEventArgs e)
        {
            if (imgMnXML.Tag.Equals("D"))
            {
                return;
            }

            classListNFSCab x = GridNFe.SelectedItem as classListNFSCab;
            if (x != null)
            {
                // The path is Documents\ZALLENIX\<CNPJ with "/" as
                // "-">\XML_SERVICO\<year>\<month folder>\<recipient name>\<refnf>.xml. Only
                // File.Exists below decides, so any difference from the layout used when saving
                // shows the "not available" message.
                string abrir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                abrir += @"\ZALLENIX\" + SharedVariables.apps.myCNPJ.Replace("/", "-");
                // For a note dated in March this gives "3 - Março", and ToUpper below makes the
                // folder "3 - MARÇO".
                string mesA = (x.demi.Month.ToString() + " - " + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(x.demi.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR"))));
                // In the recipient folder name, "&" becomes "E" and "/" becomes "-", so "A&B/C"
                // becomes "AEB-C".
                abrir = abrir + @"\XML_SERVICO\" + x.demi.Date.Year.ToString() + @"\" + mesA.ToUpper() + @"\" + x.dest_xnome.Replace("&","E").Replace("/", "-") + @"\" + x.refnf + ".xml";

                if (File.Exists(abrir))
                {
                    SSL_WebBrowser windows = new SSL_WebBrowser { Owner = this.Owner };
                    windows.txtAjuda.Visibility = Visibility.Collapsed;
                    // The XML file is shown in SSL_WebBrowser through a file Uri; the dialog's
                    // result is ignored.
                    windows.Browser.Source = new Uri(abrir);
                    if (windows.ShowDialog() == true)
                    {
                    }
                }
                else
                {
                    MessageBox.Show("Desculpe... O arquivo ainda não esta disponível...", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

        }

        private void DetalheServico_Click(object sender, RoutedEventArgs e)
        {

            classListServicos x = GridServicos.SelectedItem as classListServicos;
            if (x != null)
            {
                id_nfServico = x.id;
                SharedVariables.apps.id_nfServico = id_nfServico;
                AbreDetalheServico();
            }
        }

        /// <summary>
        /// After confirmation, deletes the selected service row in the database. Only when
        /// DeletarItem returns true is the row removed from ListNFSeServ and the totals
        /// recalculated. A false result changes nothing on screen.
        /// </summary>
        private void mnExcluir_Click(object sender, RoutedEventArgs e)
        {

            classListServicos x = GridServicos.SelectedItem as classListServicos;

            if (x != null)
            {


                // The question shows the service code and description so the user can check the
                // row.
                MessageBoxResult result = MessageBox.Show("Deseja apagar este serviços? \r\n\r\n" + x.cserv.ToString() + " - " + x.xserv, "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        //Delete

                        if (s_NFSeServico.DeletarItem(StrConn, x.id))
                        {
                            s_NFSeServico.ListNFSeServ.Remove(x);
                            RecalculaTotais();
                            edtPesqProd.Text = "";
                        }
                        break;
                }


            }

        }

        private void rTotais()
        {

        }
        private void DetalheDuplicata_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// After confirmation, DeletarDuplicataServico is called with the header id, the list is
        /// reloaded and the button is reset to "Add.." with tag "AA" regardless of Habilit.
        /// </summary>
        private async void mnExcluirDup_Click(object sender, RoutedEventArgs e)
        {

            classCadastroTitulo C = GridTitulo.SelectedItem as classCadastroTitulo;

            if (C != null)
            {
                classListNFSCab x = GridNFe.SelectedItem as classListNFSCab;

                MessageBoxResult result = MessageBox.Show("Deseja apagar as Duplicatas para esta Nota de Serviço?", "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        //Delete
                        if (s_Duplicata.DeletarDuplicataServico(StrConn, x.id))
                        {
                            GridTitulo.ItemsSource = await s_Duplicata.ListaCadTitulo(
                                StrConn, 0, x.id, 0, 0, 0, C.id_clifor, "REC");
                            // Index 0 is set only when the reloaded grid already has a selection.
                            if (GridTitulo.SelectedItem != null)
                            {
                                GridTitulo.SelectedIndex = 0;
                            }

                            txtBtnAdd.Text = "Add..";
                            imgAddTitulo.Tag = "AA";
                        }
                        break;
                }
            }

            // Runs on every path, including when nothing was selected or the user answered No.
            GridTitulo.Items.Refresh();
        }

        /// <summary>
        /// Copies the selected carrier's data into the trans_* fields and the transport boxes. With
        /// no selection, every one of them is cleared, with the numeric ids set to 0.
        /// </summary>
        private void cbxTrans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classListClifor t = cbxTrans.SelectedItem as classListClifor;
            if (t != null)
            {
                trans_cnpj = t.cnpj_cpf;
                trans_xnome = t.razaosocial;
                transp_ie = t.inscricao_ci;
                // There is no separator between number and complement, so "Rua X", "10" and "A"
                // give "Rua X, 10A".
                trans_xend = t.logradouro + ", " + t.numero + t.complemento;
                edtxEnder.Text = trans_xend;
                trans_xmun = t.cidade;
                trans_cmun = t.codcidade;
                trans_uf = t.uf;
                trans_xplaca = t.placa_transp.Trim();
                transp_placa_uf = t.placauf_transp;
                transp_id = t.id_clifor;
                edtCPFCNPJ_TR.Text = t.cnpj_cpf;
                edtCidade_TR.Text = t.cidade;
                edtUF_TR.Text = t.uf;
                edtPlaca.Text = t.placa_transp.Trim();
                cbxUF.Text = t.placauf_transp;
                transp_ie = t.inscricao_ci;
                edtTransIE.Text = t.inscricao_ci;
            }

            // Checked after the copy block, so setting the index to -1 from
            // cbxTipFrete_SelectionChanged empties all carrier data.
            if (cbxTrans.SelectedIndex == -1)
            {
                trans_cnpj = "";
                trans_xnome = "";
                transp_ie = "";
                trans_xend = "";
                edtxEnder.Text = "";
                trans_xmun = "";
                trans_cmun = 0;
                trans_uf = "";
                trans_xplaca = "";
                transp_placa_uf = "";
                transp_id = 0;
                edtCPFCNPJ_TR.Text = "";
                edtTransIE.Text = "";
                edtCidade_TR.Text = "";
                edtUF_TR.Text = "";
                edtPlaca.Text = "";
                cbxUF.Text = "";
            }
        }

        private void txtAmb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the configuration window on its item 1. The configuration is reloaded after it
            // closes, whatever the dialog returned.
            ConfigSistema config = new ConfigSistema { Owner = this.Owner };
            config.SelectItemNaLista(1);
            config.ShowDialog();

            BuscaConfiguracao();
        }

    }
}
