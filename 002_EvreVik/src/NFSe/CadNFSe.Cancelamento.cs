/*
 * This partial window class handles the municipal NFS-e web service for the note selected in
 * GridNFe. The xml member writes a request file into the customer's folder, and the code loads
 * that file and sends it with the configured certificate to either the homologation or the
 * production client, chosen by ambienteemi. It then stores the reply on disk and, for
 * cancellations, in PostgreSQL. mnCancela_Nfe drives cancellation: it asks for confirmation and
 * runs CancelaNota, and it changes database rows and toolbar tags only when the service accepts.
 * The other methods serve the address and form UI: CEP lookup, the state and city combos, CEP
 * masking, clearing, validation, PDF opening and the client/supplier filter cycle. Habilitado
 * switches the whole form between edit and browse mode through colours, read-only flags and image
 * Tag codes that other handlers check.
 */
using System;
using System.Data;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvreVik.ViewModel;
using Npgsql;
using EvreVik.Custom_Dialog;
using EvreVik.CadNFe;
using System.Xml;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography.Xml;
using System.Xml.Schema;
using Encoding = System.Text.Encoding;
using ClosedXML.Excel;
using System.Collections.ObjectModel;
using Util = global::ViewModel.Util;
namespace EvreVik.NFSe
{
    public partial class CadNFSe : Window
    {
        /// <summary>
        /// Sends the batch request written by xml.SolicitaLoteNFSe, read back from
        /// "sLote&lt;refnf&gt;.xml" in the customer's folder. A reply with
        /// "&lt;sit&gt;100&lt;/sit&gt;" is saved as "Lote&lt;refnf&gt;.xml" in that folder. Returns
        /// false when no row is selected, the file cannot be loaded, the reply lacks
        /// "&lt;sit&gt;100&lt;/sit&gt;" (shown in a message box, the request file kept) or the
        /// cleanup delete fails.
        /// </summary>
        private bool SolicitaLoteXML()
        {
            // The as cast yields null both when nothing is selected and when the selected item is
            // not a classListNFSCab.
            classListNFSCab CabNF = GridNFe.SelectedItem as classListNFSCab;
            if (CabNF == null)
            {
                return false;
            }
            else
            {
                X509Certificate2 x509Cert = null;
                // ServicePointManager is process-wide, so this forces TLS 1.2 for every later
                // connection in the application, not just this call.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                XmlDocument RetornoNfse = new XmlDocument();
                // The certificate file path and password come from shared settings; the
                // constructor throws if either is wrong, and nothing in this method catches that.
                x509Cert = new X509Certificate2(SharedVariables.apps.CaminhoCertificado, SharedVariables.apps.SenhaCertificado);
                // PathMeusDocumentos is joined without a separator, so it must already end with
                // one; the customer name is made path-friendly, e.g. "A&B/SP" becomes "AEB-SP".
                string Caminho = PathMeusDocumentos + CabNF.dest_xnome.Replace("&", "E").Replace("/", "-");

                // The folder is created here so that the request file and the later Lote reply
                // have somewhere to go.
                if (!Directory.Exists(Caminho))
                {
                    var info = System.IO.Directory.CreateDirectory(Caminho);
                }
                // refnf is trimmed, so " 123 " yields "...\sLote123.xml".
                Caminho = Caminho + "\\sLote" + CabNF.refnf.Trim() + ".xml";
                // The note is chosen by the id_nfse field, not by CabNF, so both must refer to the
                // same note; this call must run before the Load below reads the file.
                xml.SolicitaLoteNFSe(SharedVariables.apps.StrConn, id_nfse, SharedVariables.apps.CaminhoCertificado, SharedVariables.apps.SenhaCertificado);
                try
                {
                    // Any load error, whether a missing file or malformed XML, ends up in the same
                    // "not found" message.
                    RetornoNfse.Load(Caminho);
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show("O xml desta Nota Fiscal não foi encontrado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }

                string XmlNFSe = "";

                // ambienteemi picks the endpoint: 2 uses the homologation client and 1 the
                // production client. Any other value sends nothing, so the empty reply is reported
                // below as an error.
                if (ambienteemi == 2)
                {
                    using (NfseCaxiasHomologacao.ServicosClient Rsp = new NfseCaxiasHomologacao.ServicosClient())
                    {
                        // The client certificate is attached before the call, so the request goes
                        // out with the configured certificate.
                        Rsp.ClientCredentials.ClientCertificate.Certificate = x509Cert;
                        XmlNFSe = Rsp.obterLoteNotaFiscal(RetornoNfse.InnerXml.ToString());
                    }
                }

                else if (ambienteemi == 1)
                {
                    using (NfseCaxiasProducao.ServicosClient Rsp = new NfseCaxiasProducao.ServicosClient())
                    {
                        Rsp.ClientCredentials.ClientCertificate.Certificate = x509Cert;
                        XmlNFSe = Rsp.obterLoteNotaFiscal(RetornoNfse.InnerXml.ToString());
                    }

                }
                // Success is a plain substring test, so a status tag written with spaces or
                // attributes counts as failure; the raw reply is shown to the user.
                if (!XmlNFSe.Contains("<sit>100</sit>"))
                {
                    System.Windows.MessageBox.Show("Não foi possível obter o lote desta Nota Fiscal!\r\n\r\n" + XmlNFSe, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                // The folder path is rebuilt because Caminho now names the request file;
                // StreamWriter(path) overwrites any earlier Lote file for this refnf.
                StreamWriter strXML = new StreamWriter(PathMeusDocumentos + CabNF.dest_xnome.Replace("&", "E").Replace("/", "-") + "\\Lote" + CabNF.refnf.Trim() + ".xml");
                strXML.WriteLine(XmlNFSe);
                strXML.Close();
                // The request file is removed only after the reply is saved; a failed delete
                // returns false even though the Lote file already exists.
                if (File.Exists(Caminho))
                {
                    try
                    {
                        File.Delete(Caminho);
                    }
                    catch (IOException e)
                    {
                        Console.WriteLine(e.Message);
                        return false;
                    }
                }
                return true;
            }

        }
        /// <summary>
        /// This is an async void click handler, so exceptions from the awaited SQL calls are not
        /// returned to any caller.
        /// </summary>
        private async void mnCancela_Nfe(object sender, RoutedEventArgs e)
        {
            classListNFSCab CabNF = GridNFe.SelectedItem as classListNFSCab;
            if (CabNF == null) return;

            MessageBoxResult result = System.Windows.MessageBox.Show("Deseja cancelar está nota? \r\n\r\nNota Nº" + CabNF.nnfs_e.ToString() + " - " + CabNF.dest_xnome, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:

                    // CancelaNota runs synchronously, so the window stays blocked during the web
                    // service call.
                    if (CancelaNota())
                    {
                        // The database is updated only after the service reports status 100. The
                        // header gets status 'C', and the linked installments are flagged 'T' with
                        // a note appended; in PostgreSQL a NULL obs stays NULL after ||.
                        await sql.ExcSql(SharedVariables.apps.StrConn, "update nfs_cabecalho set status ='C' where id ='" + id_nfse.ToString() + "'");
                        await sql.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set cancelado = 'T', obs = obs || ' - CANCELADO PELA NFSE' WHERE id_nfs = '" + id_nfse.ToString() + "'");

                        // The in-memory row is updated so that the grid shows 'C' after Refresh
                        // without reloading from the database.
                        CabNF.status = "C";

                        // These are the same "D"/"A" tag codes that Habilitado sets on these
                        // images.
                        imgEditar.Tag = "D";
                        imgEnv.Tag = "A";

                        GridNFe.Items.Refresh();
                        System.Windows.MessageBox.Show("Nota Cancelada", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Eum Erro ocorreu e não foi possível Cancelada sua Nota Fiscal", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }
        /// <summary>
        /// Builds and sends the cancellation request from the customer's "CANCELADAS" subfolder. It
        /// returns false for no selection, a missing request file, any other ambienteemi, or a
        /// reply without status 100.
        /// </summary>
        private bool CancelaNota()
        {
            // As in SolicitaLoteXML, a missing or foreign selection ends here with false.
            classListNFSCab CabNF = GridNFe.SelectedItem as classListNFSCab;
            if (CabNF == null)
            {
                return false;
            }
            else
            {

                if (imgMnCancelaNfe.Equals("D"))
                    return false;


                X509Certificate2 x509Cert = null;

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                XmlDocument RetornoNfse = new XmlDocument();

                x509Cert = new X509Certificate2(SharedVariables.apps.CaminhoCertificado, SharedVariables.apps.SenhaCertificado);
                // Caminho is a folder ending in a backslash. Both "cancel<refnf>.xml" and
                // "CANCELAMENTO - <refnf>.xml" are built from it with refnf untrimmed, so any
                // spaces become part of the file names.
                string Caminho = PathMeusDocumentos + CabNF.dest_xnome.Replace("&", "E").Replace("/", "-") + "\\CANCELADAS\\";

                // The cancellation request file must be produced before the Load below; id_nfse
                // again selects the note.
                xml.SolicitaCancelamento(SharedVariables.apps.StrConn, id_nfse, SharedVariables.apps.CaminhoCertificado, SharedVariables.apps.SenhaCertificado);
                try
                {
                    RetornoNfse.Load(Caminho + "cancel" + CabNF.refnf + ".xml");
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show("O xml desta Nota Fiscal não foi encontrado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }

                string XmlNFSe = "";

                // The homologation and production branches differ only in the client type; both
                // save, store and clean up the same way.
                if (ambienteemi == 2)
                {
                    using (NfseCaxiasHomologacao.ServicosClient Rsp = new NfseCaxiasHomologacao.ServicosClient())
                    {
                        Rsp.ClientCredentials.ClientCertificate.Certificate = x509Cert;
                        XmlNFSe = Rsp.cancelarNotaFiscal(RetornoNfse.InnerXml.ToString());
                    }
                    if (XmlNFSe.Contains("<sit>100</sit>"))
                    {
                        // The reply goes to disk before the database insert, so a copy exists even
                        // if the insert fails.
                        StreamWriter strXML = new StreamWriter(Caminho + "CANCELAMENTO - " + CabNF.refnf + ".xml");
                        strXML.WriteLine(XmlNFSe);
                        strXML.Close();

                        // GravarXMLCancelamento swallows its own errors, so a failed insert still
                        // lets this method return true; the note's emission date demi is stored
                        // with the reply.
                        GravarXMLCancelamento(SharedVariables.apps.StrConn, XmlNFSe, CabNF.demi);

                        if (File.Exists(Caminho + "cancel" + CabNF.refnf + ".xml"))
                        {
                            try
                            {
                                File.Delete(Caminho + "cancel" + CabNF.refnf + ".xml");
                            }
                            catch (IOException e)
                            {
                                Console.WriteLine(e.Message);
                                // The service has already accepted the cancellation, so a leftover
                                // request file does not change the result.
                            }
                        }
                        return true;
                    }
                    else
                        return false;
                }

                else if (ambienteemi == 1)
                {
                    using (NfseCaxiasProducao.ServicosClient Rsp = new NfseCaxiasProducao.ServicosClient())
                    {
                        Rsp.ClientCredentials.ClientCertificate.Certificate = x509Cert;
                        XmlNFSe = Rsp.cancelarNotaFiscal(RetornoNfse.InnerXml.ToString());
                    }
                    // This uses the same status-100 substring test and the same follow-up steps as
                    // the homologation branch.
                    if (XmlNFSe.Contains("<sit>100</sit>"))
                    {
                        StreamWriter strXML = new StreamWriter(Caminho + "CANCELAMENTO - " + CabNF.refnf + ".xml");
                        strXML.WriteLine(XmlNFSe);
                        strXML.Close();

                        GravarXMLCancelamento(SharedVariables.apps.StrConn, XmlNFSe, CabNF.demi);

                        if (File.Exists(Caminho + "cancel" + CabNF.refnf + ".xml"))
                        {
                            try
                            {
                                File.Delete(Caminho + "cancel" + CabNF.refnf + ".xml");
                            }
                            catch (IOException e)
                            {
                                Console.WriteLine(e.Message);
                            }
                        }
                        return true;
                    }
                    // A production reply without status 100 returns false without a message;
                    // mnCancela_Nfe then shows its generic error.
                    return false;
                }
                return false;
            }

        }
        /// <summary>
        /// Stores the cancellation reply as bytea in nfse_xml_cancelamento, keyed by the current
        /// id_nfse. Encoding.UTF8 keeps non-ASCII characters intact.
        /// </summary>
        public void GravarXMLCancelamento(string StrConn, string Resposta, DateTime dataEmisao)
        {
            try
            {
                // Each call opens its own connection, and the using block closes it even when the
                // insert throws.
                using (NpgsqlConnection cn = new NpgsqlConnection(StrConn))
                {
                    cn.Open();
                    // Inserir uma amostra de bytes no banco de dados  
                    string sSql = "insert into nfse_xml_cancelamento (id_nfs, xml, data_emisao) values (@id_nfs, @xml, @data_emisao) ";
                    byte[] bXml = Encoding.UTF8.GetBytes(Resposta);
                    using (NpgsqlCommand cmdIns = new NpgsqlCommand(sSql, cn))
                    {
                        // The key comes from the id_nfse field rather than a parameter, so the
                        // caller must have it set to the cancelled note.
                        cmdIns.Parameters.AddWithValue("id_nfs", id_nfse);
                        // The bytea parameter is sized to the UTF-8 byte count, not to the string
                        // length.
                        cmdIns.Parameters.Add("xml", NpgsqlTypes.NpgsqlDbType.Bytea, bXml.Length).Value = bXml;
                        cmdIns.Parameters.AddWithValue("data_emisao", dataEmisao);
                        cmdIns.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors only reach the console, so callers cannot tell that the row was not
                // written.
                Console.WriteLine(ex.ToString());
            }
        }
        private async void btnBuscaCep_Click(object sender, RoutedEventArgs e)
        {
            // imgOk carries "D" whenever Habilitado has put the form in browse mode, so lookups
            // run only while editing.
            if (imgOk.Tag.Equals("D")) return;
            // The InformaCep dialog is read back through SharedVariables.apps.CEP, which is
            // cleared before and after so that a stale value is never queried.
            SharedVariables.apps.CEP = "";
            var window = new InformaCep()
            {
                Owner = this.Owner
            };
            if (window.ShowDialog() == true)
            {
                try
                {
                    using (wsCorreios.AtendeClienteClient webService = new wsCorreios.AtendeClienteClient())
                    {
                        // Any failure here, including a null uf or cidade in the reply, is caught
                        // by the outer catch and leaves the fields partly filled.
                        var rsp = webService.consultaCEP(SharedVariables.apps.CEP);

                        if (rsp != null)
                        {
                            // Each address field is copied in upper case, and only when the reply
                            // has it, so missing parts keep their current text.
                            if (rsp.end != null)
                                edtRua.Text = rsp.end.ToUpper();
                            if (rsp.complemento != null)
                                edtComp.Text = rsp.complemento.ToUpper();
                            if (rsp.bairro != null)
                                edtBairro.Text = rsp.bairro.ToUpper();
                            //Estado
                            foreach (classAuxEstado est in sEstados.ListAuxEstado)
                            {
                                // The scan stops at the first null entry. Sigla holds the last
                                // state compared, which is the matching one only when a match was
                                // found.
                                if (est == null)
                                {
                                    break;
                                }
                                Sigla = est.sigla;
                                if (est.sigla.Equals(rsp.uf.ToUpper()))
                                {
                                    // Setting SelectedItem raises cbxEstado_SelectionChanged,
                                    // which starts its own asynchronous city reload for that
                                    // state.
                                    cbxEstado.SelectedItem = est;
                                    break;
                                }
                            }
                            // Cities are loaded directly here only when the list is still empty,
                            // using the Sigla left by the loop above.
                            if (!string.IsNullOrEmpty(Sigla) && sCidades.ListCidades.Count == 0)
                            {
                                cbxCidades.ItemsSource = await sCidades.BuscaCidades(SharedVariables.apps.StrConn, Sigla);
                            }

                            foreach (classCidades cid in sCidades.ListCidades)
                            {
                                // The city name must equal the upper-cased reply exactly; if
                                // several entries match, the last one stays selected.
                                if (cid.nom_municipio.Equals(rsp.cidade.ToUpper()))
                                {
                                    cbxCidades.SelectedItem = cid;
                                }
                            }
                            // The reply's CEP is stripped of formatting and then re-formatted by
                            // Aux, the same path edtCep_LostFocus uses.
                            edtCep.Text = Aux.FormataCep(Aux.SemFormatacao(rsp.cep));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                SharedVariables.apps.CEP = "";
            }
        }
        private async void cbxEstado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classAuxEstado item = cbxEstado.SelectedItem as classAuxEstado;
            if (item == null) return;

            // The city list always follows the chosen state, and the selection is reset so that no
            // city from the previous state stays selected.
            cbxCidades.ItemsSource = await sCidades.BuscaCidades(SharedVariables.apps.StrConn, item.sigla);
            cbxCidades.SelectedIndex = -1;
        }
        /// <summary>
        /// This works like GravarXMLCancelamento but writes to nfs_xml_saida, and it also reports
        /// failures through email.EnviaErro as well as the console.
        /// </summary>
        public void GravarXML_NFSe(string StrConn, string Resposta, DateTime dataEmisao)
        {
            try
            {
                using (NpgsqlConnection cn = new NpgsqlConnection(StrConn))
                {
                    cn.Open();
                    // Inserir uma amostra de bytes no banco de dados  
                    string sSql = "insert into nfs_xml_saida (id_nfs, xml, data_emisao) values (@id_nfs, @xml, @data_emisao) ";
                    byte[] bXml = Encoding.UTF8.GetBytes(Resposta);
                    using (NpgsqlCommand cmdIns = new NpgsqlCommand(sSql, cn))
                    {
                        cmdIns.Parameters.AddWithValue("id_nfs", id_nfse);
                        cmdIns.Parameters.Add("xml", NpgsqlTypes.NpgsqlDbType.Bytea, bXml.Length).Value = bXml;
                        cmdIns.Parameters.AddWithValue("data_emisao", dataEmisao);
                        cmdIns.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                email.EnviaErro("NFSE - GravarXML_NFSe()", ex.ToString());
            }
        }
        private void edtCep_KeyUp(object sender, KeyEventArgs e)
        {
            // Backspace and Enter are skipped so that deleting back over a separator does not
            // immediately append it again.
            if (e.Key == Key.Back)
            {
                return;
            }
            else if (e.Key == Key.Return)
            {
                return;
            }
            else
            {
                // While typing, "95" becomes "95." and "95.010" becomes "95.010-", with the caret
                // moved to the end. Pasted text skips these lengths and is fixed on LostFocus.
                if (edtCep.Text.Length == 2)
                {
                    edtCep.Text = edtCep.Text + ".";
                    edtCep.Select(edtCep.Text.Length, 0);
                }
                else if (edtCep.Text.Length == 6)
                {
                    edtCep.Text = edtCep.Text + "-";
                    edtCep.Select(edtCep.Text.Length, 0);
                }
            }
        }
        private void edtCep_LostFocus(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D")) return;

            // On leaving the field, the text is stripped and re-formatted regardless of how it was
            // typed.
            edtCep.Text = Aux.FormataCep(Aux.SemFormatacao(edtCep.Text));
        }
        private bool ValidaInformacoes()
        {
            Boolean IsValid = true;
            classListNFSCab ld_ListNFSCab = GridNFe.SelectedItem as classListNFSCab;

            // This empty collection is replaced straight away by ValidaInfoXML's result, which may
            // be null.
            ListaErros = new ObservableCollection<classListaErroNFe>();

            ValidaXML_NFSe XMLNFSe = new ValidaXML_NFSe();
            // The selected row is passed as is, even when it is null.
            ListaErros = XMLNFSe.ValidaInfoXML(SharedVariables.apps.StrConn, ld_ListNFSCab);

            myErros.ItemsSource = ListaErros;

            // Both a null result and an empty error list count as valid; myErros shows whatever
            // was returned.
            if (ListaErros != null && ListaErros.Count > 0)
            {
                IsValid = false;
            }

            return IsValid;
        }
        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
            classListNFSCab CabNF = GridNFe.SelectedItem as classListNFSCab;
            if (CabNF == null) return;
            if (string.IsNullOrEmpty(CabNF.refnf)) return;

            // The PDF is expected in the customer's PDF subfolder, named by the trimmed refnf.
            var Caminho = PathMeusDocumentos + CabNF.dest_xnome.Replace("&", "E").Replace("/", "-") + "\\PDF\\" + CabNF.refnf.Trim() + ".pdf";

            if (File.Exists(Caminho))
            {
                System.Diagnostics.Process.Start(Caminho);
            }
            else
            {
                // After SolicitaPDF the same path is tried again; if it still does not exist,
                // Process.Start throws and the message below is shown.
                SolicitaPDF();
                try
                {
                    System.Diagnostics.Process.Start(Caminho);
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show("Ouve um problema ao tentar solicitar seu PDF por favor tente mais tarde!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
        private async void btnAtulizarCliente_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit) return;

            // Each click cycles the filter C → F → T → C and reloads cbxCliente for the new letter
            // with no selection; any other tag value leaves everything unchanged.
            switch (imgCadTipo.Tag)
            {
                case "C":
                    imgCadTipo.Tag = "F";
                    cbxCliente.ItemsSource = await s_clifor.ListaClifor(StrConn, "F", "SEM_BUSCA", "");
                    cbxCliente.SelectedIndex = -1;
                    break;
                case "F":
                    imgCadTipo.Tag = "T";
                    cbxCliente.ItemsSource = await s_clifor.ListaClifor(StrConn, "T", "SEM_BUSCA", "");
                    cbxCliente.SelectedIndex = -1;
                    break;
                case "T":
                    imgCadTipo.Tag = "C";
                    cbxCliente.ItemsSource = await s_clifor.ListaClifor(StrConn, "C", "SEM_BUSCA", "");
                    cbxCliente.SelectedIndex = -1;
                    break;
            }
        }
        private void LimpaCampos()
        {
            // Several fields are assigned twice, first "" and later "0"; the later assignments
            // win, so numeric fields end up as "0".
            edtNNFiscal.Text = "";
            edtNSerie.Text = "";
            edtChave.Text = "";
            edtSituacao.Text = "";
            cbxHora.Text = "";
            edtCPFCNPJ.Text = "";
            edtCidade.Text = "";
            edtUF_dest.Text = "";
            edtIME.Text = "";
            edtPesqProd.Text = "";
            edtCPFCNPJ_TR.Text = "";
            edtCidade_TR.Text = "";
            edtUF_TR.Text = "";
            edtPlaca.Text = "";
            edtRNTRC.Text = "";
            edtTransIE.Text = "";
            edtQtdVolume.Text = "0";
            edtPesoBruto.Text = "0";
            edtPesoLiquido.Text = "0";
            edtValorOrignal.Text = "";
            edtDescTitulo.Text = "0";
            edtValLiq.Text = "";
            edtInfoComple.Text = "";
            edtEmailDest.Text = "";
            edtvRedBcCivil.Text = "";
            edtTDesconto.Value = 0;
            edtBcISS_ST.Text = "";
            edt_vISS_ST.Value = 0;
            edtBCvISS.Text = "";
            edtISS.Value = 0;
            edtValTotLiq.Text = "";
            edtValTotServ.Text = "";
            edtValTotNota.Text = "";
            edtValTotII.Text = "";
            edtValTotPIS.Text = "";
            edtValTotCOFINS.Text = "";
            edtValTotCredICMS.Text = "";
            edtValTotTributos.Text = "";
            edtValRetPis.Text = "";
            edtValRetCofins.Text = "";
            edtValRetIR.Text = "";
            edtVal_Inss.Text = "";
            edtValCSLL.Text = "";
            edtxEnder.Text = "";
            edtCliente.Text = "";
            cbxCliente.SelectedIndex = -1;
            cbxTrans.SelectedIndex = -1;
            cbxUF.SelectedIndex = -1;
            cbxTipoNf.SelectedIndex = -1;
            // The observation list is cleared before myListInfoAdd is refreshed, so the list shows
            // empty.
            ListaObservacao.Clear();
            myListInfoAdd.SelectedIndex = -1;
            myListInfoAdd.Items.Refresh();
            cbxTipFrete.SelectedIndex = -1;
            edtvRedBcCivil.Text = "0";
            edtTDesconto.Value = 0;
            edtBcISS_ST.Text = "0";
            edt_vISS_ST.Text = "0";
            edtBCvISS.Text = "0";
            edtISS.Text = "0";
            edtValTotLiq.Text = "0";
            edtValTotServ.Text = "0";
            edtValTotNota.Text = "0";
            edtValTotII.Text = "0";
            edtValTotPIS.Text = "0";
            edtValTotCOFINS.Text = "0";
            edtValTotCredICMS.Text = "0";
            edtValTotTributos.Text = "0";
            edtValRetPis.Text = "0";
            edtValRetCofins.Text = "0";
            edtValRetIR.Text = "0";
            edtVal_Inss.Text = "0";
            edtValCSLL.Text = "0";
            edtQtdVolume.Text = "0";
            edtQtdVolume.Text = "0";
            edtPesoBruto.Text = "0";
            edtPesoLiquido.Text = "0";
            edtValorOrignal.Text = "0";
            edtValLiq.Text = "0";
            GridServicos.ItemsSource = null;
            GridTitulo.ItemsSource = null;

            LimparDadosObra();
        }
        private void Habilitado(bool SimNao)
        {
            // SimNao true means edit mode. The same flag drives colours, read-only flags, the grid
            // lock and the toolbar tag codes.
            Util.TrocaCor(cbxHora, SimNao);
            Util.TrocaCor(edtCPFCNPJ, SimNao);
            Util.TrocaCor(edtCidade, SimNao);
            Util.TrocaCor(edtUF_dest, SimNao);
            Util.TrocaCor(edtIME, SimNao);
            Util.TrocaCor(edtPesqProd, SimNao);
            // Freight index 2 always calls HabiltCamposTransport(false, SimNao). Any index other
            // than 5 in edit mode calls it with (true, true). Index 5, or browse mode, calls it
            // with (false, false).
            if (cbxTipFrete.SelectedIndex == 2)//sem frete.
            {
                HabiltCamposTransport(false, SimNao);
            }
            else if (cbxTipFrete.SelectedIndex != 5 && SimNao)
            {
                HabiltCamposTransport(true, SimNao);
            }
            else
            {
                HabiltCamposTransport(false, false);
            }
            Util.TrocaCor(edtInfoComple, SimNao);
            Util.TrocaCor(edtEmailDest, SimNao);
            Util.TrocaCor(edtvRedBcCivil, SimNao);
            Util.TrocaCor(edtTDesconto, SimNao);
            Util.TrocaCor(edtBcISS_ST, SimNao);
            Util.TrocaCor(edt_vISS_ST, SimNao);
            Util.TrocaCor(edtBCvISS, SimNao);
            Util.TrocaCor(edtISS, SimNao);
            Util.TrocaCor(edtValTotLiq, SimNao);
            Util.TrocaCor(edtValTotServ, SimNao);
            Util.TrocaCor(edtValTotNota, SimNao);
            Util.TrocaCor(edtValTotII, SimNao);
            Util.TrocaCor(edtValTotPIS, SimNao);
            Util.TrocaCor(edtValTotCOFINS, SimNao);
            Util.TrocaCor(edtValTotCredICMS, SimNao);
            Util.TrocaCor(edtValTotTributos, SimNao);
            Util.TrocaCor(edtValRetPis, SimNao);
            Util.TrocaCor(edtValRetCofins, SimNao);
            Util.TrocaCor(edtValRetIR, SimNao);
            Util.TrocaCor(edtVal_Inss, SimNao);
            Util.TrocaCor(edtValCSLL, SimNao);
            Util.TrocaCor(btnCalcDesctoGeral, SimNao);
            Util.TrocaCor(btnCalcISS_ST, SimNao);
            Util.TrocaCor(btnCalcISS, SimNao);
            Util.TrocaCor(cbxCliente, SimNao);
            Util.TrocaCor(edtRua, SimNao);
            Util.TrocaCor(edtNumero, SimNao);
            Util.TrocaCor(edtComp, SimNao);
            Util.TrocaCor(edtBairro, SimNao);
            Util.TrocaCor(edtCep, SimNao);
            edtCep.IsReadOnly = !SimNao;
            edtNumero.IsReadOnly = !SimNao;
            edtComp.IsReadOnly = !SimNao;
            edtBairro.IsReadOnly = !SimNao;
            edtCep.IsReadOnly = !SimNao;
            cbxEstado.IsEnabled = SimNao;
            cbxCidades.IsEnabled = SimNao;
            edtEmailDest.IsReadOnly = !SimNao;
            edtvRedBcCivil.IsReadOnly = !SimNao;
            edtTDesconto.IsReadOnly = !SimNao;
            edtBcISS_ST.IsReadOnly = !SimNao;
            edt_vISS_ST.IsReadOnly = !SimNao;
            edtBCvISS.IsReadOnly = !SimNao;
            edtISS.IsReadOnly = !SimNao;
            edtValTotLiq.IsReadOnly = !SimNao;
            edtValTotServ.IsReadOnly = !SimNao;
            edtValTotNota.IsReadOnly = !SimNao;
            edtValTotII.IsReadOnly = !SimNao;
            edtValTotPIS.IsReadOnly = !SimNao;
            edtValTotCOFINS.IsReadOnly = !SimNao;
            edtValTotCredICMS.IsReadOnly = !SimNao;
            edtValTotTributos.IsReadOnly = !SimNao;
            edtValRetPis.IsReadOnly = !SimNao;
            edtValRetCofins.IsReadOnly = !SimNao;
            edtValRetIR.IsReadOnly = !SimNao;
            edtVal_Inss.IsReadOnly = !SimNao;
            edtValCSLL.IsReadOnly = !SimNao;
            edtIME.IsReadOnly = !SimNao;
            edtInfoComple.IsReadOnly = !SimNao;

            // The note grid is disabled during editing, so the selection cannot change under the
            // open form.
            GridNFe.IsEnabled = !SimNao;
            cbxCliente.IsReadOnly = !SimNao;
            // In GridTitulo only the Vencimento and R$ Valor columns follow the mode. Headers are
            // matched by Equals, so they must be exactly these strings.
            foreach (DataGridColumn item in GridTitulo.Columns)
            {
                if (item.Header.Equals("Vencimento"))
                {
                    item.IsReadOnly = !SimNao;
                }
                if (item.Header.Equals("R$ Valor"))
                {
                    item.IsReadOnly = !SimNao;
                }
            }

            if (SimNao)
            {
                GridCliente.Visibility = Visibility.Visible;
                // A new record starts the client filter at "C", the first step of the cycle in
                // btnAtulizarCliente_Click.
                if (InsertOuEdite.Equals("I"))
                {
                    imgCadTipo.Tag = "C";
                }

                imgAddInfo.Tag = "AA";
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
                imgAtualizar.Tag = "D";
                imgEmail.Tag = "D";
                imgEnv.Tag = "D";
                imgBtnCorreios.Tag = "A";
            }
            else
            {
                GridCliente.Visibility = Visibility.Hidden;
                imgAddInfo.Tag = "AD";
                // Leaving edit mode clears InsertOuEdite, so the next edit session has to set it
                // again.
                InsertOuEdite = "";

                imgAdd.Tag = "A";
                imgEditar.Tag = "A";
                imgOk.Tag = "D";
                // Only a selection past the first row gives "EA"; the first row (index 0) and no
                // selection (-1) both give "ED".
                if (GridNFe.SelectedIndex > 0)
                    imgCancelar.Tag = "EA";
                else
                    imgCancelar.Tag = "ED";
                imgAtualizar.Tag = "A";
                imgExInfo.Tag = "ED";
                imgBtnCorreios.Tag = "D";
            }
        }
    }
}
