/*
 * Handles the NFSe window's button and menu actions on the row selected in GridNFe. These actions
 * cancel an edit or delete a draft or errored note, email a note after an optional boleto, send a
 * note to the municipal service, and duplicate a note with its services and installments.
 * Numbering runs through CalculaNumeroSequencial, which loads the next sequence number, renumbers
 * the installments through RenumeraDuplicata and lets CalcChave build and store the reference. The
 * handlers share window state: the image controls' Tag strings act as mode and enable flags ("D",
 * "A", "CA", "EA", "ED"), along with Habilit and the id_nfse field, which DuplicarCabecalho
 * overwrites with the new row's id.
 */
using EvreVik.Classes;
using EvreVik.Email;
using EvreVik.NFe;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Xceed.Wpf.Toolkit;

namespace EvreVik.NFSe
{
    /// <summary>
    /// Lógica interna para CadNFSe.xaml
    /// </summary>
    public partial class CadNFSe : Window
    {
        #region BOTOES...

        /// <summary>
        /// One button serves as both cancel and delete, chosen by imgCancelar.Tag and the
        /// selection. With no row selected and tag "CA" it discards the edit. If Habilit shows an
        /// edit in progress, it leaves edit mode and turns the button into delete mode ("EA").
        /// Otherwise it offers to delete the selected note.
        /// </summary>
        private async void btnCancelarExcluir_Click(object sender, RoutedEventArgs e)
        {
            var cabecalho = GridNFe.SelectedItem as classListNFSCab;

            if (imgCancelar.Equals("CD") || imgCancelar.Equals("ED")) return;

            // Discarding an unsaved edit reloads the saved values through Restaurar, then parks
            // the button as "ED" and disables edit and OK ("D"), so later clicks are ignored until
            // another mode sets the tags.
            if (cabecalho == null && imgCancelar.Tag.Equals("CA"))
            {
                Habilit = false;
                Habilitado(false);
                await Restaurar();
                HabiltCamposTransport(false, false);
                imgCancelar.Tag = "ED";
                imgEditar.Tag = "D";
                imgOk.Tag = "D";
                return;
            }
            else
            {
                if (cabecalho != null && imgCancelar.Equals("CA"))
                {
                    Habilit = false;
                    Habilitado(false);
                    TipTilCancelar.Text = "Apagar um registro\r\n";
                    TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                    imgCancelar.Tag = "EA";
                }
            }

            // Habilit true means the fields are editable: this click only ends editing, restores
            // the saved values and switches the tooltip and tag to delete, so the next click
            // deletes.
            if (Habilit == true)
            {
                Habilit = false;
                Habilitado(false);
                TipTilCancelar.Text = "Apagar um registro\r\n";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                imgCancelar.Tag = "EA";
                await Restaurar();
                HabiltCamposTransport(false, false);
            }
            else
            {
                // Outside edit mode, tags "ED" and "CD" mark the button as inactive and the click
                // does nothing.
                if (imgCancelar.Tag.Equals("ED") || imgCancelar.Tag.Equals("CD")) return;

                Habilit = false;
                Habilitado(false);

                if (cabecalho == null) return;

                // Only notes with status "D" or "E" can be deleted; any other status ends the
                // handler with no message.
                if (cabecalho.status.Equals("D") || cabecalho.status.Equals("E"))
                {
                    try
                    {
                        // The dialog offers Yes and No, so only Yes acts; No matches no case and
                        // changes nothing.
                        var result = System.Windows.MessageBox.Show("Deseja realmente deletar essa NFSe?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        switch (result)
                        {
                            // Rows are deleted child first (installments, then services, then the
                            // header) so no rows are left pointing at a missing id_nfs. Each step
                            // returns as soon as ExcSql reports false. For example, if the
                            // services delete fails, the installments are already gone but the
                            // header stays.
                            case MessageBoxResult.Yes:
                                //Deleta Duplicatas
                                if (await sql.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_duplicata where id_nfs ='" + cabecalho.id.ToString() + "'") == false) { return; }
                                //Deleta serviços da NFSe
                                if (await sql.ExcSql(SharedVariables.apps.StrConn, "delete from nfs_servicos where id_nfs ='" + cabecalho.id.ToString() + "'") == false) { return; }
                                //Depois Deleta Cabeçalho da NFSe
                                if (await sql.ExcSql(SharedVariables.apps.StrConn, "delete from nfs_cabecalho where id ='" + cabecalho.id.ToString() + "'") == false) { return; }

                                // The in-memory list and grid change only after all three deletes
                                // succeed, so the grid keeps showing any note whose header is
                                // still stored.
                                s_NfSeCab.ListNFSeCab.Remove(cabecalho);
                                GridNFe.Items.Refresh();

                                break;

                            case MessageBoxResult.Cancel:
                                break;
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the email window for the selected note after trying to generate a boleto; does
        /// nothing when imgEmail.Tag is "D" or no row is selected.
        /// </summary>
        private async void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            if (imgEmail.Tag.Equals("D")) return;

            var cabecalho = GridNFe.SelectedItem as classListNFSCab;
            if (cabecalho == null) return;

            //GERA BOLETA
            try
            {
                bool GerarBoleto = false;
                int id_nfse = 0;
                int id_clifor = 0;
                ApiBoletos.CriaBoleto b = new ApiBoletos.CriaBoleto();

                // Scans the installments currently loaded in s_Duplicata.ListCadTitulo for payment
                // method "15". Each match asks BoletoHomologado about its bank and overwrites the
                // flag and both ids, so the last match decides. For example, with two matches
                // whose banks return true and then false, no boleto is generated.
                foreach (classCadastroTitulo i in s_Duplicata.ListCadTitulo)
                {
                    if (i.metodpag_nfe.Equals("15"))
                    {
                        GerarBoleto = await b.BoletoHomologado(i.cod_banco);
                        id_nfse = i.id_nfs;
                        id_clifor = i.id_clifor;
                    }
                }
                if (GerarBoleto == true)
                {
                    // One boleto call covers the note, using the note id and client id taken from
                    // the deciding installment.
                    b.Boleto(id_nfse, id_clifor, "NFSe");
                }
            }
            catch (Exception ex)
            {
                // Boleto failures are only reported through email.EnviaErro; the email window
                // still opens.
                email.EnviaErro("Gera Boleto NFSe", ex.ToString());
            }

            CarregaProgresBar.Visibility = Visibility.Visible;

            // The email window gets this window's owner, and its send image is set to "D" before
            // PassaIdOrdem loads recipient, note id, address and document type.
            EmailEnvio envio_email = new EmailEnvio
            {
                Owner = this.Owner
            };
            envio_email.ImgEmail.Tag = "D";

            await envio_email.PassaIdOrdem(cabecalho.dest_id, cabecalho.id, cabecalho.dest_xemail, "NFSe");
            // Four blank lines leave room in the message body above the link that may follow.
            envio_email.rchNotes.AppendText(Environment.NewLine);
            envio_email.rchNotes.AppendText(Environment.NewLine);
            envio_email.rchNotes.AppendText(Environment.NewLine);
            envio_email.rchNotes.AppendText(Environment.NewLine);

            // Only for issuer municipality code 4305108 is a consultation link appended, built
            // from the note's refnf.
            if (cabecalho.emi_cmun == 4305108)
                envio_email.rchNotes.AppendText(Environment.NewLine + "https://nfse.caxias.rs.gov.br/portal/consulta.jspx?nf=" + cabecalho.refnf);

            // The dialog result is not used; the progress bar is hidden after the window closes in
            // every case.
            if (envio_email.ShowDialog() == true)
            {
            }

            CarregaProgresBar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sends the selected note. After ValidaInformacoes passes, it numbers the note if needed
        /// and checks any earlier batch. It then builds and signs the XML, transmits it, fetches
        /// the returned XML and PDF, and opens the PDF. Ignored when imgEnv.Tag is "D".
        /// </summary>
        private async void btnEnvNFe_Click(object sender, RoutedEventArgs e)
        {
            if (imgEnv.Tag.Equals("D")) return;

            var cabecalho = GridNFe.SelectedItem as classListNFSCab;
            if (cabecalho == null) return;

            CarregaProgresBar.Visibility = Visibility.Visible;

            if (ValidaInformacoes() == true)
            {
                // Numbering happens only while refnf is empty, so a resent note keeps the number
                // and reference it already has.
                if (string.IsNullOrEmpty(cabecalho.refnf)) await CalculaNumeroSequencial();

                // A positive clote means a batch was already sent, so its critique is fetched
                // first. Only an unreachable endpoint, detected by matching the exception text,
                // stops the send with a warning. Any other exception from BuscaCriticaNFS is
                // swallowed and sending goes on.
                if (cabecalho.clote > 0)
                {
                    try { await BuscaCriticaNFS(); }
                    catch (Exception erro)
                    {
                        if (erro.ToString().Contains("System.ServiceModel.EndpointNotFoundException:") || erro.ToString().Contains("'Não havia um ponto de extremidade em escuta em https"))
                        {
                            System.Windows.MessageBox.Show("Parece que o serviço da sua Prefeitura está indisponível, Você pode tentar verificar se sua internet está funcionando  e/ou o site de sua prefeitura... ", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Warning);
                            CarregaProgresBar.Visibility = Visibility.Collapsed;
                            return;
                        }
                    }
                }

                // Cleared so that errors collected during this attempt are not mixed with earlier
                // ones.
                ListaErros.Clear();

                try
                {
                    // The XML is built from the stored row (cabecalho.id), not from the form
                    // fields, and is signed with the certificate path and password in
                    // SharedVariables.apps.
                    await xml.CriaXMLNFSe(SharedVariables.apps.StrConn, cabecalho.id, SharedVariables.apps.CaminhoCertificado, SharedVariables.apps.SenhaCertificado);

                    // Each step gates the next: the XML is requested only after a successful send,
                    // and the PDF only after the XML is received.
                    if (await EnvioXML_NFSe(cabecalho.emi_cnpj, cabecalho.refnf) == true)
                    {
                        if (SolicitaXML() == true)
                        {
                            SolicitaPDF();
                            // Client name with "&" turned into "E" and "/" into "-", then "\PDF\"
                            // and the trimmed refnf. For example, client "A&B/C" with refnf "123 "
                            // gives PathMeusDocumentos + "AEB-C\PDF\123.pdf". Email is enabled
                            // only if that file exists.
                            string Caminho = PathMeusDocumentos + cabecalho.dest_xnome.Replace("&", "E").Replace("/", "-") + "\\PDF\\" + cabecalho.refnf.Trim() + ".pdf";
                            if (File.Exists(Caminho) == true)
                            {
                                System.Diagnostics.Process.Start(Caminho);
                                imgEmail.Tag = "A";
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception from building, sending or fetching lands here. It shows a help
                    // message, marks the note "E" in the database and in memory, re-enables edit
                    // and send, and removes the temporary critique XML.
                    System.Windows.MessageBox.Show("Parece que o Site da prefeitura para emissão de Notas não esta funcionando!\r\n\r\n" +
                        "Você pode entrar em contato com a gestora do serviço nos seguintes telefones:\r\n\r\n" +
                        "Horário comercial:\t  (00) 0000-0001\r\n" +
                        "Plantão 24H:\t  (00) 90000-0002\r\n" +
                        "                                  (00) 0000-0003\r\n", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);

                    // The temporary file is named "sCritica" + trimmed refnf + ".xml" under the
                    // client folder, and every "..." in the whole path is removed before deletion.
                    string XML_Temp = PathMeusDocumentos + cabecalho.dest_xnome.Replace("&", "E").Replace("/", "-") +
                                                              "\\sCritica" + cabecalho.refnf.Trim() + ".xml";
                    XML_Temp = XML_Temp.Replace("...", "");

                    // The stored status is written for the row whose id is in the id_nfse field;
                    // the selected header object is then set to match.
                    await sql.ExcSql(SharedVariables.apps.StrConn, "update nfs_cabecalho set status ='E' where id ='" + id_nfse.ToString() + "'");

                    cabecalho.status = "E";

                    imgEditar.Tag = "A";
                    imgEnv.Tag = "A";
                    GridNFe.Items.Refresh();

                    DeletaArqTemporario(XML_Temp);
                }
            }
            // Reached also when validation fails, so the progress bar never stays visible after
            // this handler.
            CarregaProgresBar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Loads the next sequence for code "98", from the production table when ambienteemi is 1
        /// or the homologation table when it is 2. It renumbers the installments, copies number and
        /// series into the fields and the selected header, and lets CalcChave store the reference.
        /// If ambienteemi is neither, the number stays 0 and the series "S". Returns false only
        /// when no row is selected.
        /// </summary>
        private async Task<bool> CalculaNumeroSequencial()
        {
            uint nfe_num_seq = 0;
            string serie = "S";

            var cabecalho = GridNFe.SelectedItem as classListNFSCab;
            if (cabecalho == null) return false;

            //Busca Número sequencial...
            if (ambienteemi == 1)
            {
                await s_NumerosNFSe.SelectNumSeqNFe(StrConn, "98");
                foreach (classNumNFe i in s_NumerosNFSe.ListNumerosSeqNFe)
                {
                    // If the list holds several rows, each one triggers a renumbering and the last
                    // row's number and series are the ones kept.
                    nfe_num_seq = i.nfse_num_seq;
                    serie = i.nfse_serie;
                    // RenumeraDuplicata is async void and runs without being awaited, so its
                    // database updates and grid refresh can finish after CalcChave has run.
                    RenumeraDuplicata(nfe_num_seq.ToString(), cabecalho.id);
                }
            }
            else if (ambienteemi == 2)
            {
                await s_NumerosNFSe.SelectNumSeqNFeHomo(StrConn, "98");
                foreach (classNumNFe i in s_NumerosNFSe.ListNumerosSeqNFeHomo)
                {
                    nfe_num_seq = i.nfse_num_seq;
                    serie = i.nfse_serie;

                    RenumeraDuplicata(nfe_num_seq.ToString(), cabecalho.id);
                }
            }

            edtNNFiscal.Text = nfe_num_seq.ToString();
            edtNSerie.Text = serie.ToString();
            cabecalho.nnfs_e = nfe_num_seq;
            cabecalho.serie = serie;

            // CalcChave reads nnfs_e and serie from the header just updated, so those assignments
            // must come first.
            edtChave.Text = CalcChave();

            return true;
        }

        /// <summary>
        /// Builds the reference as cuf + emitter CNPJ + "98" + series + "00" + the number padded to
        /// nine digits + cnfs_e. For example, nnfs_e 57 adds "000000057". Only a 39-character
        /// result is saved, together with status "D", and copied to the header. Any other length is
        /// returned without storing anything. Returns "" when no row is selected.
        /// </summary>
        private string CalcChave()
        {
            var cabecalho = GridNFe.SelectedItem as classListNFSCab;
            if (cabecalho == null) return "";

            string strNumRefNFSeCompleto = "";
            string strNumNFSe = cabecalho.serie;

            strNumRefNFSeCompleto = cuf.ToString() + cabecalho.emi_cnpj + "98" + strNumNFSe + "00" + cabecalho.nnfs_e.ToString("000000000") + cabecalho.cnfs_e;

            edtNNFiscal.Text = cabecalho.nnfs_e.ToString();
            edtNSerie.Text = cabecalho.serie;

            // Without the exact length the fields still show number and series, but refnf and
            // status stay unchanged in both database and memory.
            if (strNumRefNFSeCompleto.Length == 39)
            {

                try
                {
                    using (NpgsqlConnection cn = new NpgsqlConnection(StrConn))
                    {
                        cn.Open();

                        // A parameterized update; the row is chosen by the id_nfse field, and the
                        // status literal "D" marks the note as numbered but not yet sent.
                        string query = "update nfs_cabecalho set nnfs_e=@nnfs_e, serie =@serie, " +
                         "refnf = @refnf, status='" + "D" + "' where id =@id";

                        using (NpgsqlCommand cmd = new NpgsqlCommand(query, cn))
                        {
                            // nnfs_e is a uint; casting to long passes it as a signed 64-bit value
                            // that holds every uint.
                            cmd.Parameters.AddWithValue("nnfs_e", (long)cabecalho.nnfs_e);
                            cmd.Parameters.AddWithValue("serie", cabecalho.serie ?? "");
                            cmd.Parameters.AddWithValue("refnf", strNumRefNFSeCompleto);
                            cmd.Parameters.AddWithValue("id", id_nfse);
                            cmd.ExecuteNonQuery();

                            // The header object changes only after ExecuteNonQuery returns, so a
                            // failed update leaves its old refnf and status.
                            cabecalho.refnf = strNumRefNFSeCompleto;
                            cabecalho.status = "D";
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are emailed and shown, and the method still returns the composed
                    // string, which the caller puts into edtChave.
                    email.EnviaErro("NFE - btnXML_Click()", ex.ToString());
                    System.Windows.MessageBox.Show(ex.ToString());
                }
            }

            return strNumRefNFSeCompleto;
        }

        /// <summary>
        /// Sets num_nfe on every installment of id_NFSe, then reloads the installments of the note
        /// in id_nfse and rewrites each ndup as number-position. For example, number 57 with three
        /// installments gives "57-1", "57-2", "57-3", in the order ListaCadTitulo returns them.
        /// </summary>
        private async void RenumeraDuplicata(string NumNFe, int id_NFSe)
        {
            int I = 1;
            await sql.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set num_nfe ='" + NumNFe + "' where id_nfs ='" + id_NFSe.ToString() + "'");

            await s_Duplicata.ListaCadTitulo(SharedVariables.apps.StrConn, 0, id_nfse, 0, 0, 0, dest_id, "REC");

            foreach (classCadastroTitulo i in s_Duplicata.ListCadTitulo)
            {
                await sql.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set " +
                    "ndup ='" + i.num_nfe.ToString() + "-" + I++ + "'" +
                    " where id ='" + i.id.ToString() + "'");
            }

            // The grid is rebound from a fresh query so it shows the new ndup values rather than
            // the list loaded before the updates.
            GridTitulo.ItemsSource = await s_Duplicata.ListaCadTitulo(SharedVariables.apps.StrConn, 0, id_nfse, 0, 0, 0, dest_id, "REC");
            GridTitulo.Items.Refresh();
        }

        #endregion BOTOES...

        /// <summary>
        /// After confirmation, copies the header, then the services, then the installments onto the
        /// new id that DuplicarCabecalho leaves in id_nfse. If the installment copy fails, the new
        /// note's installments are removed through DeletarDuplicataServico and the handler stops.
        /// </summary>
        private async void MnDuplicar_Click(object sender, RoutedEventArgs e)
        {
            var cabecalho = GridNFe.SelectedItem as classListNFSCab;
            if (cabecalho == null) return;

            var I = System.Windows.MessageBox.Show("Deseja realmente duplicar essa nota? \r\n\r\nNota Nº" + cabecalho.nnfs_e.ToString() + " - " + cabecalho.dest_xnome, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (I)
            {
                case MessageBoxResult.Yes:
                    {
                        if (DuplicarCabecalho(cabecalho) == true)
                        {
                            // DuplicarCabecalho set id_nfse to the id the insert returned.
                            int newId = id_nfse;

                            // Services are read from the source note (cabecalho.id) and written
                            // under newId; the installment step runs only if this returns true.
                            if (DuplicarServicos(s_NFSeServico.ListaNFSeServ(SharedVariables.apps.StrConn, cabecalho.id, 0), newId) == true)
                            {
                                // The services grid is bound to the source note's services, which
                                // match the copy just made.
                                GridServicos.ItemsSource = s_NFSeServico.ListaNFSeServ(SharedVariables.apps.StrConn, cabecalho.id, 0);

                                if (DuplicarDuplicata(await s_Duplicata.ListaCadTitulo(SharedVariables.apps.StrConn, 0, cabecalho.id, 0, 0, 0, dest_id, "REC"), newId) == false)
                                {
                                    s_Duplicata.DeletarDuplicataServico(StrConn, newId);
                                    return;
                                }
                                else
                                {
                                    // id_nfse now holds the copy's id, so the grid shows the new
                                    // note's installments.
                                    GridTitulo.ItemsSource = await s_Duplicata.ListaCadTitulo(SharedVariables.apps.StrConn, 0, id_nfse, 0, 0, 0, dest_id, "REC");
                                    GridTitulo.Items.Refresh();
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Inserts a copy of the header and returns true with id_nfse set to the new id. The copy
        /// gets a new cnfs_e, the current date, status "D", a null refnf and empty cancellation and
        /// RPS fields. Emitter data comes from the window's fields, while recipient, transport and
        /// totals come from the source row. Returns false on any error.
        /// </summary>
        private bool DuplicarCabecalho(classListNFSCab cabecalho)
        {
            try
            {
                using (NpgsqlConnection cn = new NpgsqlConnection(StrConn))
                {
                    cn.Open();

                    string query = "insert into nfs_cabecalho " +
                        "(cnfs_e, mod, demi, hemi, tpnf, refnf, tpimp, tpemis, " +
                            "cancelada, motcanc, datacanc, notasub, canhoto, ambienteemi, formaemi, empreitadaglobal, " +
                        "rps, serierps, dataemissaorpspapel, " +
                            "emi_cnpj,emi_xnome, emi_xfant, emi_im, emi_xemail, emi_xsite, " +
                            "emi_xlgr, emi_nro, emi_xcpl, emi_xbairro, emi_cmun, emi_xmun, emi_uf, emi_cep, emi_cpais, emi_xpais, " +
                            "emi_fone, emi_fone2, emi_ie, emi_regimetrib, " +
                        "dest_cnpj, dest_xnome, dest_xemail, dest_ie, dest_im, dest_ime, dest_fone, dest_fone2, " +
                            "dest_xlgr, dest_nro, dest_xcpl, dest_xbairro, dest_cmun, dest_xmun, dest_uf, dest_cep, dest_cpais, dest_xpais, " +
                        "trans_xnome, trans_cnpj, trans_xinsc_est, trans_xplaca, trans_xend, trans_cmun, trans_xmun, trans_uf, trans_cpais, trans_xpais, trans_vtipofrete, " +
                            "vserv, vredbccivil, vdesc, vtnf, vtliq, totalaproxtrib, vret_ir, vret_pispasep, vret_cofins, vret_csll, vret_inss, vtliqfaturas, vbciss, viss, vbcstiss, vstiss, " +
                            "infadiclt,infadic, infadices, infadicat, status, dest_id, tipo_cadastro, transp_id) " +

                            "values (@cnfs_e, @mod, @demi, @hemi, @tpnf, @refnf, @tpimp, @tpemis, " +
                            "@cancelada, @motcanc, @datacanc, @notasub, @canhoto, @ambienteemi, @formaemi, @empreitadaglobal, " +
                                "@rps, @serierps, @dataemissaorpspapel, " +
                                "@emi_cnpj,@emi_xnome, @emi_xfant, @emi_im, @emi_xemail, @emi_xsite, " +
                                "@emi_xlgr, @emi_nro, @emi_xcpl, @emi_xbairro, @emi_cmun, @emi_xmun, @emi_uf, @emi_cep, @emi_cpais, @emi_xpais, " +
                                "@emi_fone, @emi_fone2, @emi_ie, @emi_regimetrib, " +
                                "@dest_cnpj, @dest_xnome, @dest_xemail, @dest_ie, @dest_im, @dest_ime, @dest_fone, @dest_fone2, " +
                                "@dest_xlgr, @dest_nro, @dest_xcpl, @dest_xbairro, @dest_cmun, @dest_xmun, @dest_uf, @dest_cep, @dest_cpais, @dest_xpais, " +
                                "@trans_xnome, @trans_cnpj, @trans_xinsc_est, @trans_xplaca, @trans_xend, @trans_cmun, @trans_xmun, @trans_uf, @trans_cpais, @trans_xpais, @trans_vtipofrete, " +
                                "@vserv, @vredbccivil, @vdesc, @vtnf, @vtliq, @totalaproxtrib, @vret_ir, @vret_pispasep, @vret_cofins, @vret_csll, @vret_inss, " +
                                "@vtliqfaturas, @vbciss, @viss, @vbcstiss, @vstiss, @infadiclt,@infadic, @infadices, @infadicat, @status, @dest_id, @tipo_cadastro, @transp_id) returning id; ";

                    using (NpgsqlCommand command = new NpgsqlCommand(query, cn))
                    {
                        command.Parameters.AddWithValue("cnfs_e", Aux.cNF());
                        command.Parameters.AddWithValue("mod", modelo);
                        command.Parameters.AddWithValue("demi", DateTime.Now);

                        // An empty time picker is filled with the current time, so hemi is never
                        // stored null and the picker shows the value used.
                        if (!cbxHora.Value.HasValue) cbxHora.Value = DateTime.Now;
                        command.Parameters.AddWithValue("hemi", cbxHora.Value);
                        command.Parameters.AddWithValue("tpnf", 1);
                        // refnf starts null, so the copy has no reference until it is numbered.
                        command.Parameters.AddWithValue("refnf", DBNull.Value);
                        command.Parameters.AddWithValue("tpimp", 1);

                        command.Parameters.AddWithValue("tpemis", "N");
                        command.Parameters.AddWithValue("cancelada", 'N');
                        command.Parameters.AddWithValue("motcanc", DBNull.Value);
                        command.Parameters.AddWithValue("datacanc", DBNull.Value);
                        command.Parameters.AddWithValue("notasub", DBNull.Value);
                        command.Parameters.AddWithValue("canhoto", nfs_canhoto);
                        command.Parameters.AddWithValue("ambienteemi", ambienteemi);
                        command.Parameters.AddWithValue("formaemi", 2);
                        command.Parameters.AddWithValue("empreitadaglobal", 2);

                        command.Parameters.AddWithValue("rps", DBNull.Value);
                        command.Parameters.AddWithValue("serierps", DBNull.Value);
                        command.Parameters.AddWithValue("dataemissaorpspapel", DBNull.Value);

                        command.Parameters.AddWithValue("emi_cnpj", emi_cnpj);
                        command.Parameters.AddWithValue("emi_xnome", emi_xnome);
                        command.Parameters.AddWithValue("emi_xfant", emi_xfant);
                        command.Parameters.AddWithValue("emi_im", emi_im);
                        command.Parameters.AddWithValue("emi_xemail", emi_xemail);
                        // An empty site string is stored as NULL instead of "".
                        if (emi_xsite.Equals("")) command.Parameters.AddWithValue("emi_xsite", DBNull.Value);
                        else command.Parameters.AddWithValue("emi_xsite", emi_xsite);

                        command.Parameters.AddWithValue("emi_xlgr", emi_xlgr);
                        command.Parameters.AddWithValue("emi_nro", emi_nro);
                        command.Parameters.AddWithValue("emi_xcpl", emi_xcpl);

                        command.Parameters.AddWithValue("emi_xbairro", emi_xbairro);
                        command.Parameters.AddWithValue("emi_cmun", emi_cmun);
                        command.Parameters.AddWithValue("emi_xmun", emi_xmun);
                        command.Parameters.AddWithValue("emi_uf", emi_uf);
                        command.Parameters.AddWithValue("emi_cep", emi_cep);
                        command.Parameters.AddWithValue("emi_cpais", emi_cpais);
                        command.Parameters.AddWithValue("emi_xpais", emi_xpais);
                        command.Parameters.AddWithValue("emi_fone", emi_fone);
                        command.Parameters.AddWithValue("emi_fone2", DBNull.Value);
                        command.Parameters.AddWithValue("emi_ie", emi_ie);
                        command.Parameters.AddWithValue("emi_regimetrib", emi_crt);

                        //DESTINATÁRIO
                        command.Parameters.AddWithValue("dest_id", cabecalho.dest_id);
                        command.Parameters.AddWithValue("dest_cnpj", cabecalho.dest_cnpj);
                        command.Parameters.AddWithValue("dest_xnome", cabecalho.dest_xnome);
                        // Empty optional recipient fields are stored as NULL; the email is trimmed
                        // first.
                        if (!string.IsNullOrEmpty(cabecalho.dest_xemail)) command.Parameters.AddWithValue("dest_xemail", cabecalho.dest_xemail.Trim());
                        else command.Parameters.AddWithValue("dest_xemail", DBNull.Value);
                        if (!string.IsNullOrEmpty(cabecalho.dest_ie)) command.Parameters.AddWithValue("dest_ie", cabecalho.dest_ie);
                        else command.Parameters.AddWithValue("dest_ie", DBNull.Value);
                        if (!string.IsNullOrEmpty(cabecalho.dest_im)) command.Parameters.AddWithValue("dest_im", cabecalho.dest_im);
                        else command.Parameters.AddWithValue("dest_im", DBNull.Value);
                        if (!cabecalho.dest_ime.Equals("")) command.Parameters.AddWithValue("dest_ime", cabecalho.dest_ime);
                        else command.Parameters.AddWithValue("dest_ime", DBNull.Value);
                        command.Parameters.AddWithValue("dest_fone", cabecalho.dest_fone);
                        if (string.IsNullOrEmpty(cabecalho.dest_fone2)) command.Parameters.AddWithValue("dest_fone2", DBNull.Value);
                        else command.Parameters.AddWithValue("dest_fone2", cabecalho.dest_fone2);

                        command.Parameters.AddWithValue("dest_xlgr", cabecalho.dest_xlgr);
                        command.Parameters.AddWithValue("dest_nro", cabecalho.dest_nro);
                        command.Parameters.AddWithValue("dest_xcpl", cabecalho.dest_xcpl);
                        command.Parameters.AddWithValue("dest_xbairro", cabecalho.dest_xbairro);
                        command.Parameters.AddWithValue("dest_cmun", cabecalho.dest_cmun);

                        command.Parameters.AddWithValue("dest_xmun", cabecalho.dest_xmun);
                        command.Parameters.AddWithValue("dest_uf", cabecalho.dest_uf);
                        command.Parameters.AddWithValue("dest_cep", cabecalho.dest_cep);
                        command.Parameters.AddWithValue("dest_cpais", cabecalho.dest_cpais);
                        command.Parameters.AddWithValue("dest_xpais", cabecalho.dest_xpais);

                        //Transportador
                        if (cabecalho.transp_id == 0) command.Parameters.AddWithValue("transp_id", DBNull.Value);
                        else command.Parameters.AddWithValue("transp_id", cabecalho.transp_id);
                        command.Parameters.AddWithValue("trans_xnome", cabecalho.trans_xnome);
                        command.Parameters.AddWithValue("trans_cnpj", cabecalho.trans_cnpj);
                        command.Parameters.AddWithValue("trans_xinsc_est", cabecalho.trans_xinsc_est);
                        command.Parameters.AddWithValue("trans_xplaca", cabecalho.trans_xplaca);
                        command.Parameters.AddWithValue("trans_xend", cabecalho.trans_xend);
                        // A municipality code of 0 is stored as NULL, the same rule applied to a
                        // transp_id of 0 just above.
                        if (cabecalho.trans_cmun == 0) command.Parameters.AddWithValue("trans_cmun", DBNull.Value);
                        else command.Parameters.AddWithValue("trans_cmun", cabecalho.trans_cmun);
                        command.Parameters.AddWithValue("trans_xmun", cabecalho.trans_xmun);
                        command.Parameters.AddWithValue("trans_uf", cabecalho.trans_uf);
                        // Country code and name are fixed values here, not taken from the source
                        // note.
                        command.Parameters.AddWithValue("trans_cpais", 1058);
                        command.Parameters.AddWithValue("trans_xpais", "BRASIL");
                        command.Parameters.AddWithValue("trans_vtipofrete", cabecalho.trans_vtipofrete);

                        command.Parameters.AddWithValue("vserv", cabecalho.vserv);
                        command.Parameters.AddWithValue("vredbccivil", cabecalho.vredbccivil);
                        command.Parameters.AddWithValue("vdesc", cabecalho.vdesc);
                        command.Parameters.AddWithValue("vtnf", cabecalho.vtnf);
                        command.Parameters.AddWithValue("vtliq", cabecalho.vtliq);
                        command.Parameters.AddWithValue("totalaproxtrib", cabecalho.totalaproxtrib);
                        command.Parameters.AddWithValue("vret_ir", cabecalho.vret_ir);
                        command.Parameters.AddWithValue("vret_pispasep", cabecalho.vret_pispasep);
                        command.Parameters.AddWithValue("vret_cofins", cabecalho.vret_cofins);
                        command.Parameters.AddWithValue("vret_csll", cabecalho.vret_csll);
                        command.Parameters.AddWithValue("vret_inss", cabecalho.vret_inss);
                        command.Parameters.AddWithValue("vtliqfaturas", cabecalho.vtliqfaturas);
                        command.Parameters.AddWithValue("vbciss", cabecalho.vbciss);
                        command.Parameters.AddWithValue("viss", cabecalho.viss);
                        command.Parameters.AddWithValue("vbcstiss", cabecalho.vbcstiss);
                        command.Parameters.AddWithValue("vstiss", cabecalho.vstiss);

                        // infadiclt receives the source note's emitter municipality code.
                        command.Parameters.AddWithValue("infadiclt", cabecalho.emi_cmun);
                        command.Parameters.AddWithValue("infadic", cabecalho.infadic);
                        command.Parameters.AddWithValue("infadices", "N");
                        command.Parameters.AddWithValue("infadicat", 1);
                        command.Parameters.AddWithValue("status", 'D');
                        command.Parameters.AddWithValue("tipo_cadastro", cabecalho.tipo_cadastro);
                        try
                        {
                            // The new row's id is returned by the insert and used to select the
                            // new row and as the new id_nfse.
                            int max = Convert.ToInt32(command.ExecuteScalar());

                            // InsertDadosObra gets the new id before the list is reloaded.
                            InsertDadosObra(max);
                            // The whole list is reloaded with empty filters, and the new row is
                            // selected. Later code that reads GridNFe.SelectedItem then works on
                            // the copy.
                            GridNFe.ItemsSource = s_NfSeCab.ListaNFSeCab(StrConn, "", "");
                            foreach (classListNFSCab i in GridNFe.ItemsSource)
                            {
                                if (i.id == max)
                                {
                                    GridNFe.SelectedItem = i;
                                    GridNFe.ScrollIntoView(i);
                                    GridNFe.Focus();
                                    break;
                                }
                            }

                            // id_nfse is set only after a successful insert, so a failed
                            // duplication leaves it pointing at the previous note.
                            id_nfse = max;
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // Insert errors are emailed and shown. Connection failures are caught
                            // by the outer handler with no message, and both paths return false.
                            email.EnviaErro("Duplicar - Gravar()", ex.ToString());
                            System.Windows.MessageBox.Show(ex.ToString());
                        }
                    }
                }
            }
            catch (Exception) { }

            return false;
        }
    }
}
