using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using System.Xml.Schema;
using SharedList;
using System.Threading.Tasks;
using Boleto2Net;
using Npgsql;
using FastReport;
using ViewModel;
using System.Linq;
using System.Printing;
using System.Security;
using EvreVik.Email;
using EvreVik.ViewModel;
using ZXing;
using EvreVik.NFSe;
using EvreVik.NFSe.RetornosWebService;

namespace EvreVik.NFSe
{
	public partial class CadNFSe : Window
    {
        /// <summary>
        /// Inserts every item of serv as a new nfs_servicos row linked to id_nfse, using one open
        /// connection and one SQL text for all items. Returns true when every insert succeeds,
        /// which includes an empty serv. On the first failure it calls s_NFSeServico.DeletarItem
        /// with StrConn and id_nfse, emails the error, shows it and returns false, so later items
        /// are never tried.
        /// </summary>
        private bool DuplicarServicos(ObservableCollection<classListServicos> serv, int id_nfse)
        {
            using (NpgsqlConnection Conn1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conn1.Open();

                    // Each @name placeholder must match a parameter added below without the @;
                    // adding a column means changing the column list, the VALUES list and the
                    // AddWithValue calls together.
                    string SqlServ = "INSERT INTO nfs_servicos (id_nfs, nitem, cserv, clcserv, id_servico, xserv, localtributacao,"
                        + " localverifresserv, utrib, qtrib, vunit, vserv, vdesc, vbciss, piss, viss, vbcinss, pretinss, vretinss, vred,"
                        + " vbcret_ir, pret_ir, vret_ir, vbccofins, pretcofins, vretcofins, vbccsll, pretcsll, vretcsll, vbcpispasep,"
                        + " pretpispasep, vretpispasep, totalaproxtribserv, vredbcst, vbcst, pissst, vissst, id_prod)"
                        + " Values (@id_nfs, @nitem, @cserv, @clcserv, @id_servico, @xserv, @localtributacao, @localverifresserv, @utrib, @qtrib, @vunit, @vserv,"
                        + " @vdesc, @vbciss, @piss, @viss, @vbcinss, @pretinss, @vretinss, @vred, @vbcret_ir, @pret_ir, @vret_ir, @vbccofins,"
                        + " @pretcofins, @vretcofins, @vbccsll, @pretcsll, @vretcsll, @vbcpispasep, @pretpispasep, @vretpispasep, @totalaproxtribserv,"
                        + " @vredbcst, @vbcst, @pissst, @vissst, @id_prod);";

                    foreach (var c in serv)
                    {
                        // A new command is built for each item because each pass adds all 38
                        // parameters; reusing one command would need its parameter collection
                        // cleared first.
                        using (NpgsqlCommand cmd = new NpgsqlCommand(SqlServ, Conn1))
                        {
                            // id_nfs comes from the id_nfse argument, not from the item, so the
                            // copies attach to the new invoice whatever invoice the source items
                            // belonged to.
                            cmd.Parameters.AddWithValue("id_nfs", id_nfse);
                            cmd.Parameters.AddWithValue("nitem", c.nitem);
                            cmd.Parameters.AddWithValue("cserv", c.cserv);
                            cmd.Parameters.AddWithValue("clcserv", c.clcserv);
                            cmd.Parameters.AddWithValue("id_servico", c.id_servico);
                            cmd.Parameters.AddWithValue("xserv", c.xserv);
                            cmd.Parameters.AddWithValue("localtributacao", c.localtributacao);
                            cmd.Parameters.AddWithValue("localverifresserv", c.localverifresserv);
                            cmd.Parameters.AddWithValue("utrib", c.utrib);
                            cmd.Parameters.AddWithValue("qtrib", c.qtrib);
                            cmd.Parameters.AddWithValue("vunit", c.vunit);
                            cmd.Parameters.AddWithValue("vserv", c.vserv);
                            cmd.Parameters.AddWithValue("vdesc", c.vdesc);
                            cmd.Parameters.AddWithValue("vbciss", c.vbciss);
                            cmd.Parameters.AddWithValue("piss", c.piss);
                            cmd.Parameters.AddWithValue("viss", c.viss);
                            cmd.Parameters.AddWithValue("vbcinss", c.vbcinss);
                            cmd.Parameters.AddWithValue("pretinss", c.pretinss);
                            cmd.Parameters.AddWithValue("vretinss", c.vretinss);
                            cmd.Parameters.AddWithValue("vred", c.vred);
                            cmd.Parameters.AddWithValue("vbcret_ir", c.vbcret_ir);
                            cmd.Parameters.AddWithValue("pret_ir", c.pret_ir);
                            cmd.Parameters.AddWithValue("vret_ir", c.vret_ir);
                            cmd.Parameters.AddWithValue("vbccofins", c.vbccofins);
                            cmd.Parameters.AddWithValue("pretcofins", c.pretcofins);
                            cmd.Parameters.AddWithValue("vretcofins", c.vretcofins);
                            cmd.Parameters.AddWithValue("vbccsll", c.vbccsll);
                            cmd.Parameters.AddWithValue("pretcsll", c.pretcsll);
                            cmd.Parameters.AddWithValue("vretcsll", c.vretcsll);
                            cmd.Parameters.AddWithValue("vbcpispasep", c.vbcpispasep);
                            cmd.Parameters.AddWithValue("pretpispasep", c.pretpispasep);
                            cmd.Parameters.AddWithValue("vretpispasep", c.vretpispasep);
                            cmd.Parameters.AddWithValue("totalaproxtribserv", c.totalaproxtribserv);
                            cmd.Parameters.AddWithValue("vredbcst", c.vredbcst);
                            cmd.Parameters.AddWithValue("vbcst", c.vbcst);
                            cmd.Parameters.AddWithValue("pissst", c.pissst);
                            cmd.Parameters.AddWithValue("vissst", c.vissst);
                            cmd.Parameters.AddWithValue("id_prod", c.id_prod);

                            // This inner catch handles a failing insert and reports it as
                            // "Duplicar - Gravar()", the same label the outer catch uses, so the
                            // email alone does not tell which stage failed.
                            try
                            {
                                cmd.ExecuteNonQuery();

                            }
                            catch (Exception ex)
                            {
                                // DeletarItem runs before the message box, so the cleanup call
                                // happens even if the user leaves the dialog open.
                                s_NFSeServico.DeletarItem(StrConn, id_nfse);
                                email.EnviaErro("Duplicar - Gravar()",ex.ToString());

                                System.Windows.MessageBox.Show(ex.ToString());
                                return false;
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Covers failures outside the per-item try, such as Conn1.Open, with the same
                    // DeletarItem call, email and message as an insert failure.
                    s_NFSeServico.DeletarItem(StrConn, id_nfse);
                    email.EnviaErro("Duplicar - Gravar()", ex.ToString());

                    System.Windows.MessageBox.Show(ex.ToString());
                    return false;
                }

            }

            return true;

        }
        /// <summary>
        /// Inserts every installment in duplicata into nfe_duplicata, linked to the service invoice
        /// through id_nfs. Returns true when all inserts succeed or the list is empty, and false on
        /// the first failure after showing the exception. This method sends no error email and
        /// deletes nothing, so rows written before a failure stay in the table.
        /// </summary>
        private bool DuplicarDuplicata(ObservableCollection<classCadastroTitulo> duplicata, int id_nfse)
        {
            try
            {
                using (NpgsqlConnection Conn1 = new NpgsqlConnection(StrConn))
                {
                    Conn1.Open();

                    // Column names and @ placeholders are paired in the same order; every
                    // placeholder needs a matching AddWithValue call in the loop.
                    string SqlDup = "INSERT INTO nfe_duplicata (id_clifor, id_nf, num_nfe, num_serie_nf," +
                      "ndup, data_lancamento, dvenc, vdup, tipo_titulo, id_conta_contabil," +
                      "obs, cancelado, metodpag, cod_banco, id_carteira, id_prazo, metodpag_nfe, " +
                      "indpag, pago, id_nfs) VALUES (@id_clifor, @id_nf, @num_nfe, @num_serie_nf, @ndup, @data_lancamento, " +
                      "@dvenc, @vdup, @tipo_titulo, @id_conta_contabil, @obs, @cancelado, @metodpag, @cod_banco, " +
                      "@id_carteira, @id_prazo, @metodpag_nfe, @indpag, @pago, @id_nfs);";

                            
                    foreach (var c in duplicata)
                    {
                        using (NpgsqlCommand cmd = new NpgsqlCommand(SqlDup, Conn1))
                        {
                            cmd.Parameters.AddWithValue("id_clifor", c.id_clifor);
                            // id_nf is always written as null, so each copied row is tied to an
                            // invoice only through id_nfs.
                            cmd.Parameters.AddWithValue("id_nf", DBNull.Value);
                            cmd.Parameters.AddWithValue("num_nfe", c.num_nfe);
                            cmd.Parameters.AddWithValue("num_serie_nf", c.num_serie_nf);
                            cmd.Parameters.AddWithValue("ndup", c.ndup);
                            cmd.Parameters.AddWithValue("data_lancamento", c.data_lancamento);
                            cmd.Parameters.AddWithValue("dvenc", c.dvenc);
                            cmd.Parameters.AddWithValue("vdup", c.vdup);
                            cmd.Parameters.AddWithValue("tipo_titulo", c.tipo_titulo);
                            cmd.Parameters.AddWithValue("id_conta_contabil", c.id_conta_contabil);
                            cmd.Parameters.AddWithValue("obs", c.obs);
                            cmd.Parameters.AddWithValue("cancelado", c.cancelado);
                            cmd.Parameters.AddWithValue("metodpag", c.metodpag);
                            cmd.Parameters.AddWithValue("cod_banco", c.cod_banco);
                            cmd.Parameters.AddWithValue("id_carteira", c.id_carteira);
                            // Here the property name differs from the column: id_prazoPag fills
                            // id_prazo.
                            cmd.Parameters.AddWithValue("id_prazo", c.id_prazoPag);
                            cmd.Parameters.AddWithValue("metodpag_nfe", c.metodpag_nfe);
                            cmd.Parameters.AddWithValue("indpag", c.indpag);
                            cmd.Parameters.AddWithValue("pago", c.pago);
                            cmd.Parameters.AddWithValue("id_nfs", id_nfse);

                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // Returning inside the loop ends the method at once, so the outer
                                // using still closes Conn1.
                                System.Windows.MessageBox.Show(ex.ToString());
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Sends the saved batch XML of the selected row, writes the outcome to nfs_cabecalho and
        /// the row, stores the returned cLote, then waits and returns the result of
        /// BuscaCriticaNFS. It returns false early when there are unsaved edits, no row is
        /// selected, the certificate or the XML file cannot be loaded, the reply holds a faultcode,
        /// or the cLote update throws. Rows whose status is T or C are not sent and go straight to
        /// the wait and the critique.
        /// </summary>
        public async Task<bool> EnvioXML_NFSe(string CNPJ, string Chave)
        {
            // An imgOk Tag of "A" stops the send until the user saves.
            if (imgOk.Tag.Equals("A"))
            {
                MessageBox.Show("Salve as alterações antes de continuar!", "SSL - Info", MessageBoxButton.OK,
                   MessageBoxImage.Information);
                return false;
            }

            if (!(GridNFe.SelectedItem is classListNFSCab RownFSe)) return false;

            X509Certificate2 Certificado = null;
            // Sets the process-wide ServicePointManager protocol to TLS 1.2 before any SOAP call;
            // the other service methods here set it again the same way.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                // Besides the message, a certificate failure sets refnf to null for id_nfse and
                // empties edtChave.
                Certificado = new X509Certificate2(SharedVariables.apps.CaminhoCertificado,
                SharedVariables.apps.SenhaCertificado);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Seu Certificado digital não foi encontrado. Não é possível continuar sem um certificado.",
                    "SSL - Info",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                await sql.ExcSql(SharedVariables.apps.StrConn,
                    "update nfs_cabecalho set refnf = null where id ='" + id_nfse.ToString() + "'");
                edtChave.Text = "";
                return false;
            }

            XmlDocument docRequest = new XmlDocument();

            try
            {
                // Example: dest_xnome "A&B/C" with Chave " 123 " loads PathMeusDocumentos +
                // "AEB-C\123.xml"; after concatenation every "..." in the whole path is removed.
                docRequest.Load((PathMeusDocumentos + RownFSe.dest_xnome.Replace("&", "E").Replace("/", "-") + "\\" + Chave.Trim() + ".xml")
               .Replace("...", ""));
            }
            catch (Exception ex)
            {
                MessageBox.Show("O xml desta Nota Fiscal não foi encontrado!", "SSL - Info",
                           MessageBoxButton.OK,
                           MessageBoxImage.Information);
                return false;
            }
            string RetEnvio = "";

            // Rows with status T or C skip the send and the cLote update but still reach the delay
            // and the critique request.
            if(!RownFSe.status.Equals("T") && !RownFSe.status.Equals("C"))
            {
                // Only 2 and 1 pick a client; any other value sends nothing and RetEnvio stays
                // empty, which then takes the else branch below and marks the row E.
                if (ambienteemi == 2)
                {
                    using (EvreVik.NfseCaxiasHomologacao.ServicosClient NfeEnvio = new EvreVik.NfseCaxiasHomologacao.ServicosClient())
                    {
                        // The certificate is attached before the call, and the client is disposed
                        // when the using block ends.
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;

                            RetEnvio = NfeEnvio.enviarLoteNotas(docRequest.InnerXml.ToString());

                    }
                }
                else
                   if (ambienteemi == 1)
                {
                    using (EvreVik.NfseCaxiasProducao.ServicosClient NfeEnvio = new EvreVik.NfseCaxiasProducao.ServicosClient())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        RetEnvio = NfeEnvio.enviarLoteNotas(docRequest.InnerXml.ToString());
                    }
                }


                // Success is found by looking for the literal text <sit>100</sit> in the raw
                // reply: T is written on success, E otherwise, in both the table and the bound
                // row, and E also sets the imgEditar and imgEnv tags to "A".
                if (RetEnvio.Contains("<sit>100</sit>"))
                {
                    await sql.ExcSql(SharedVariables.apps.StrConn, "update nfs_cabecalho set status ='T' where id ='" + id_nfse.ToString() + "'");
                    RownFSe.status = "T";
                    GridNFe.Items.Refresh();
                }
                else
                {
                    

                    await sql.ExcSql(SharedVariables.apps.StrConn, "update nfs_cabecalho set status ='E' where id ='" + id_nfse.ToString() + "'");
                    RownFSe.status = "E";
                    imgEditar.Tag = "A";
                    imgEnv.Tag = "A";
                    GridNFe.Items.Refresh();
                }


                // The faultcode check runs after the status update, so a SOAP fault leaves the row
                // at E and then shows the whole reply.
                if (RetEnvio.Contains("faultcode"))
                {
                    MessageBox.Show("Verifique a mensagem abaixo parece que uma informação fornecida no XML não é valida\r\n\r\n" + RetEnvio,
                   "SSL - Info",
                               MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }

                // The reply is read as a confirmaLote whose root element is named confirmaLote.
                System.Xml.Serialization.XmlRootAttribute xRoot = new System.Xml.Serialization.XmlRootAttribute();
                xRoot.ElementName = "confirmaLote";
                xRoot.IsNullable = true;

                MemoryStream memStream = new MemoryStream();

                // Flush pushes the buffered text into memStream, and Position must go back to 0
                // because Deserialize reads from the current position, which after writing is the
                // end.
                StreamWriter streamWrite = new StreamWriter(memStream);
                streamWrite.Write(RetEnvio);
                streamWrite.Flush();
                memStream.Position = 0;

                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(confirmaLote), xRoot);
                confirmaLote response = (confirmaLote)serializer.Deserialize(memStream);
                try
                {
                    // clote is stored in both the table and the row; BuscaCriticaNFS asks for a
                    // critique only when clote is above 0, so this step must finish first.
                    await sql.ExcSql(SharedVariables.apps.StrConn, "update nfs_cabecalho set clote ='" + response.cLote + "' where id ='" + id_nfse.ToString() + "'");
                    RownFSe.clote = response.cLote;
                    GridNFe.Items.Refresh();
                }
                catch (Exception ex)
                {


                    return false;
                }

            }

            // Every path that gets here waits 5000 ms before the critique request, including rows
            // skipped because of their status.
            await Task.Delay(5000);

            return await BuscaCriticaNFS();
        }
        /// <summary>
        /// When the selected row has clote above 0, loads the sCritica request file, sends it with
        /// obterCriticaLote, reads the reply through classTrataRetCritica and adds each reason as
        /// an entry in ListaErros. Any entry marks the invoice E and returns false. Otherwise the
        /// result is whether the request file could be deleted. It also returns false when no row
        /// is selected, the certificate path is empty or the request file is missing.
        /// </summary>
        private async Task<bool> BuscaCriticaNFS()
        {
            bool ArquiEnviado = false;
            if (!(GridNFe.SelectedItem is classListNFSCab RownFSe)) return false;



            if (String.IsNullOrEmpty(SharedVariables.apps.CaminhoCertificado))
            {
                MessageBox.Show("O Certificado Digital não foi encontrado!", "SSL - Info",
               MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            XmlDocument docRequest = new XmlDocument();
            X509Certificate2 Certificado = new X509Certificate2(SharedVariables.apps.CaminhoCertificado,
                SharedVariables.apps.SenhaCertificado);

            // Example: with refnf " 45 " the file is the recipient folder + "\sCritica45.xml",
            // with every "..." then removed.
            string XML_Temp = PathMeusDocumentos
                + RownFSe.dest_xnome.Replace("&", "E").Replace("/", "-") + "\\sCritica" + RownFSe.refnf.Trim() + ".xml";
            XML_Temp = XML_Temp.Replace("...", "");

            // When clote is 0 or below, nothing is requested and the method goes straight to the
            // final refresh and delete.
            if (RownFSe.clote>0)
            {
                RetornosWebService.classTrataRetCritica RetCritica = new RetornosWebService.classTrataRetCritica();
                xml.SolicitaCritica(SharedVariables.apps.StrConn, id_nfse, SharedVariables.apps.CaminhoCertificado,
                   SharedVariables.apps.SenhaCertificado);

                                
                try
                {
                    docRequest.Load(XML_Temp);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("O xml desta Nota Fiscal não foi encontrado!", "SSL - Info",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }

                string xRetEnvio = "";

                if (ambienteemi == 2)
                {
                    using (EvreVik.NfseCaxiasHomologacao.ServicosClient NfeEnvio = new EvreVik.NfseCaxiasHomologacao.ServicosClient())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        xRetEnvio = NfeEnvio.obterCriticaLote(docRequest.InnerXml.ToString());
                        ArquiEnviado = true;
                    }
                }
                else
                   if (ambienteemi == 1)
                {
                    using (EvreVik.NfseCaxiasProducao.ServicosClient NfeEnvio = new EvreVik.NfseCaxiasProducao.ServicosClient())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        xRetEnvio = NfeEnvio.obterCriticaLote(docRequest.InnerXml.ToString());
                        ArquiEnviado = true;

                    }
                }

               RetornosWebService.resultadoLote ErrosMotivo = 
                    RetCritica.RetornoCritica(xRetEnvio);

                List<string> Motivo = new List<string>();

                // Reasons come from NFSe.motivos when NFSe is present, otherwise from the single
                // mot text; an empty list or an empty mot gives no reasons.
                if(ErrosMotivo.NFSe!=null)
                {
                    foreach (string xMotivo in ErrosMotivo.NFSe.motivos)
                    {
                        Motivo.Add((xMotivo).ToString());
                    }
                }else
                if (!String.IsNullOrEmpty(ErrosMotivo.mot)) 
                {
                    Motivo.Add((ErrosMotivo.mot));
                }


                // ListaErros is created only when null and is not cleared here, so entries from
                // earlier calls stay in it.
                if (ListaErros == null) ListaErros = new ObservableCollection<classListaErroNFe>();
                foreach (string xMotivo in Motivo)
                {
                    // Reasons containing "ACEITA" in any letter case, or the exact text "Error1159
                    // Nota fiscal já foi emitida", are not treated as errors; for example "Nota
                    // aceita" becomes "NOTA ACEITA" and is skipped.
                    if (!xMotivo.ToUpper().Contains("ACEITA") 
                        && (!xMotivo.Contains("Error1159 Nota fiscal já foi emitida")))
                    {
                        // The code is tested in order 1310, 3594, 3705, and the first match sets
                        // the fourth argument to "SerieNaoAutorizada", "LocalTributação" or
                        // "LocalObra"; any other reason gets "". Error3705 also switches
                        // TabControlPoduto to index 4.
                        if (xMotivo.Contains("Error1310"))
                        {
                            ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png",
                               "Erros", xMotivo, "SerieNaoAutorizada", 0));
                        }
                        else
                        if (xMotivo.Contains("Error3594"))
                        {
                            ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png",
                               "Erros", xMotivo, "LocalTributação", 0));
                        }
                        else
                        if (xMotivo.Contains("Error3705"))
                        {
                            ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png",
                               "Erros", xMotivo, "LocalObra", 0));
                            TabControlPoduto.SelectedIndex = 4;
                        }
                        else
                        {
                            ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png",
                               "Erros", xMotivo, "", 0));
                        }

                        // Error3684 is tested separately from the chain above, so it gets an entry
                        // with an empty key and also asks the user whether to renumber.
                        if (xMotivo.Contains("Error3684"))
                        {
                            MessageBoxResult result = MessageBox.Show("Número de nota fiscal não pode ser utilizada com esta emissão. " +
                                "Já existe nota com número maior e data menor que esta." +
                                "\r\n\r\nDeseja gerar um novo numero para esta nota? " +
                                "\r\n\r\nNota Nº" + RownFSe.nnfs_e.ToString() + " - " + RownFSe.dest_xnome,
                                                  "SSL - Info", MessageBoxButton.YesNo,
                                                     MessageBoxImage.Question);

                            // On Yes, a new number comes from CalculaNumeroSequencial, then the
                            // main <refnf>.xml in the recipient folder is deleted.
                            if (result == MessageBoxResult.Yes)
                            {
                                string XML = PathMeusDocumentos
                                + RownFSe.dest_xnome.Replace("&", "E").Replace("/", "-") + "\\" + RownFSe.refnf.Trim() + ".xml";
                                XML = XML.Replace("...", "");

                                await CalculaNumeroSequencial();
                                DeletaArqTemporario(XML);
                            }

                        }
                    }
                }
                // ItemsSource is assigned again on each call, so the error list shows whatever
                // ListaErros now holds.
                myErros.ItemsSource = ListaErros;

                // Any entry in ListaErros, including one left from an earlier call, marks the
                // invoice E in the table and the row and sets the edit and send tags to "A".
                if (ListaErros.Count > 0)
                {
                    await sql.ExcSql(SharedVariables.apps.StrConn, "update nfs_cabecalho set status ='E' where id ='" +
                    id_nfse.ToString() + "'");
                    RownFSe.status = "E";
                    imgEditar.Tag = "A";
                    imgEnv.Tag = "A";
                    GridNFe.Items.Refresh();
                    // The request file is deleted on the error path too, but the result is false
                    // whatever the delete returns.
                    DeletaArqTemporario(XML_Temp);
                    return false;
                }
            }

            // With no errors, the result is whether the request file could be deleted; a file that
            // is already gone counts as true.
            GridNFe.Items.Refresh();
            return DeletaArqTemporario(XML_Temp);
        
        }
        /// <summary>
        /// Loads the request file pdf&lt;refnf&gt;.xml from the recipient's PDF folder, sends it
        /// with obterNotasEmPDF, decodes the Base64 text returned by
        /// classRetornoPDF.RetornoStringPDF, and writes &lt;refnf&gt;.pdf there unless that file
        /// already exists. It then deletes the request file. It returns nothing; problems are shown
        /// to the user.
        /// </summary>
        private void SolicitaPDF()
        {
            if (!(GridNFe.SelectedItem is classListNFSCab RownFSe)) return;

            X509Certificate2 Certificado = null;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;


            XmlDocument docRequest = new XmlDocument();
            Certificado = new X509Certificate2(SharedVariables.apps.CaminhoCertificado,
                  SharedVariables.apps.SenhaCertificado);

            // FolderPDF ends in "\PDF\" under the recipient folder; unlike the send and critique
            // paths, no "..." removal is done here.
            string FolderPDF = PathMeusDocumentos + RownFSe.dest_xnome.Replace("&", "E").Replace("/", "-") + "\\PDF\\";

            xml.SolicitaPDF(SharedVariables.apps.StrConn, id_nfse, SharedVariables.apps.CaminhoCertificado,
                   SharedVariables.apps.SenhaCertificado);

            try
            {
                docRequest.Load(FolderPDF + "pdf" + RownFSe.refnf.Trim() + ".xml");
            }
            catch (Exception ex)
            {
                MessageBox.Show("O xml desta Nota Fiscal não foi encontrado!", "SSL - Info",
                          MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }



            string xRetEnvio = "";

            try
            {
                if (ambienteemi == 2)
                {

                    using (EvreVik.NfseCaxiasHomologacao.ServicosClient NfeEnvio = new EvreVik.NfseCaxiasHomologacao.ServicosClient())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        xRetEnvio = NfeEnvio.obterNotasEmPDF(docRequest.InnerXml.ToString());
                    }
                }
                else
                   if (ambienteemi == 1)
                {
                    using (EvreVik.NfseCaxiasProducao.ServicosClient NfeEnvio = new EvreVik.NfseCaxiasProducao.ServicosClient())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        xRetEnvio = NfeEnvio.obterNotasEmPDF(docRequest.InnerXml.ToString());

                    }
                }
            }
            catch (Exception ex)
            {
                // Only endpoint-not-found failures, matched by the exception text, show the
                // unavailability message, hide CarregaProgresBar and return. Any other exception
                // falls through with xRetEnvio still empty, and the decode below then goes to its
                // catch.
                if (ex.ToString().Contains("System.ServiceModel.EndpointNotFoundException:") ||
                    ex.ToString().Contains("'Não havia um ponto de extremidade em escuta em https"))
                {
                    MessageBox.Show("Parece que o serviço da sua Prefeitura está indisponível, " +
                        "Você pode tentar verificar se sua internet está funcionando " +
                        " e/ou o site de sua prefeitura... ",
                        "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Warning);
                    CarregaProgresBar.Visibility = Visibility.Collapsed;
                    return;
                }
            }

            RetornosWebService.classRetornoPDF RetPDF = new RetornosWebService.classRetornoPDF();


            // The folder is created if needed before the PDF is written, because FileStream does
            // not create missing folders.
            if (!Directory.Exists(FolderPDF))
            {
                DirectoryInfo di = Directory.CreateDirectory(FolderPDF);
            }

            try
            {
                string pdfPath = FolderPDF + RownFSe.refnf.Trim() + ".pdf";
                // An existing PDF is kept as it is; decode or write failures email the reply with
                // the exception and show the reply.
                if (!File.Exists(pdfPath))
                {
                    byte[] PDF_Bytes = Convert.FromBase64String(RetPDF.RetornoStringPDF(xRetEnvio));

                    
                    // FileMode.CreateNew throws if the file already exists, which the File.Exists
                    // check above normally prevents.
                    FileStream stream = new FileStream(FolderPDF + RownFSe.refnf.Trim() + ".pdf", FileMode.CreateNew);
                    BinaryWriter writer = new BinaryWriter(stream);
                    writer.Write(PDF_Bytes, 0, PDF_Bytes.Length);
                    writer.Close();

                }
            }
            catch (Exception ex)
            {

                email.EnviaErro("Salva PDF - SolicitaPDF()", xRetEnvio + "\r\n" + ex.ToString());

                MessageBox.Show("Falha ao Gerar arquivo em PDF\r\n" + xRetEnvio, 
                    "SSL - Info", MessageBoxButton.OK,
                           MessageBoxImage.Information);
            }

            // The request XML is removed whether or not the PDF was written; an IOException on
            // delete is only written to the console.
            if (System.IO.File.Exists(FolderPDF + "pdf" + RownFSe.refnf.Trim() + ".xml"))
            {
                try
                {
                    System.IO.File.Delete(FolderPDF + "pdf" + RownFSe.refnf.Trim() + ".xml");
                }
                catch (System.IO.IOException e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Toggles manter_no_topo between "A" and "Z" in the table and the row; any other value is
        /// left unchanged, but the grid is still refreshed.
        /// </summary>
        private async void MnSempreNoTopo_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridNFe.SelectedItem is classListNFSCab RownFSe)) return;
            if (RownFSe.manter_no_topo.Equals("A"))
            {
                await sql.ExcSql(SharedVariables.apps.StrConn,
                "UPDATE nfs_cabecalho SET manter_no_topo='Z' where id='" + RownFSe.id + "'");
                RownFSe.manter_no_topo = "Z";
            }
            else
            if (RownFSe.manter_no_topo.Equals("Z"))
            {
                await sql.ExcSql(SharedVariables.apps.StrConn,
                "UPDATE nfs_cabecalho SET manter_no_topo='A' where id='" + RownFSe.id + "'");
                RownFSe.manter_no_topo = "A";
            }

            GridNFe.Items.Refresh();
        }

        /// <summary>
        /// Makes sure the recipient folder exists, loads the request file sXML&lt;refnf&gt;.xml,
        /// and asks the service for the invoice with obterNotaFiscal. A reply containing
        /// &lt;sit&gt;100&lt;/sit&gt; is passed to GravarXML_NFSe. It returns false when the
        /// request file is missing or, on the Homologacao path, when saving the reply fails;
        /// otherwise it returns whether the request file could be deleted.
        /// </summary>
        private bool SolicitaXML()
        {
            if (!(GridNFe.SelectedItem is classListNFSCab RownFSe)) return false;

            X509Certificate2 Certificado = null;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;


            XmlDocument docRequest = new XmlDocument();
            Certificado = new X509Certificate2(SharedVariables.apps.CaminhoCertificado,
                  SharedVariables.apps.SenhaCertificado);
            // Both paths start at the recipient folder: XML_Temp becomes the request file and
            // FolderXML the saved <refnf>.xml; neither has "..." removed.
            string XML_Temp = PathMeusDocumentos + RownFSe.dest_xnome.Replace("&", "E").Replace("/", "-");
            string FolderXML = PathMeusDocumentos + RownFSe.dest_xnome.Replace("&", "E").Replace("/", "-");


            if (!Directory.Exists(XML_Temp))
            {
                DirectoryInfo di = Directory.CreateDirectory(XML_Temp);
            }

            XML_Temp = XML_Temp + "\\sXML" + RownFSe.refnf.Trim() + ".xml";
            FolderXML = FolderXML + "\\" + RownFSe.refnf.Trim() + ".xml";


            xml.SolicitaXML_NFSe(SharedVariables.apps.StrConn, id_nfse, SharedVariables.apps.CaminhoCertificado,
                   SharedVariables.apps.SenhaCertificado);

            try
            {
                docRequest.Load(XML_Temp);
            }
            catch (Exception ex)
            {
                MessageBox.Show("O xml desta Nota Fiscal não foi encontrado!", "SSL - Info",
                           MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }



            string xRetEnvio = "";

            // Only the Homologacao branch checks for "Error1276 Nota Fiscal não encontrada",
            // deletes the request file and returns, and only it writes the reply to FolderXML.
            if (ambienteemi == 2)
            {

                using (EvreVik.NfseCaxiasHomologacao.ServicosClient NfeEnvio = new EvreVik.NfseCaxiasHomologacao.ServicosClient())
                {
                    NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                    xRetEnvio = NfeEnvio.obterNotaFiscal(docRequest.InnerXml.ToString());

                    ///não foi possível encontar a NFS
                    ///
                    if (xRetEnvio.Contains("Error1276 Nota Fiscal não encontrada"))
                    {
                        return DeletaArqTemporario(XML_Temp);
                    }
                    else
                    { 
                        if (xRetEnvio.Contains("<sit>100</sit>"))
                        {

                            // The old <refnf>.xml is deleted first because the FileMode.CreateNew
                            // below throws if the file is still there; the reply is then saved as
                            // UTF-8 bytes.
                            DeletaArqTemporario(FolderXML);

                            try
                            {
                                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(xRetEnvio);
                                FileStream stream = new FileStream(FolderXML, FileMode.CreateNew);
                                BinaryWriter writer = new BinaryWriter(stream);
                                writer.Write(buffer, 0, buffer.Length);
                                writer.Close();
                            }
                            catch (Exception ex)
                            {
                                // A write failure returns false before GravarXML_NFSe runs and
                                // leaves the request file in place.
                                return false;
                            }

                        }
                    }
                }
            }
            else
               if (ambienteemi == 1)
            {
                using (EvreVik.NfseCaxiasProducao.ServicosClient NfeEnvio = new EvreVik.NfseCaxiasProducao.ServicosClient())
                {
                    NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                    xRetEnvio = NfeEnvio.obterNotaFiscal(docRequest.InnerXml.ToString());
                }
            }



            // In both environments, a reply containing <sit>100</sit> is passed with the row's
            // demi to GravarXML_NFSe.
            if (xRetEnvio.Contains("<sit>100</sit>"))
            {
                GravarXML_NFSe(SharedVariables.apps.StrConn, xRetEnvio, RownFSe.demi);
            }


            return DeletaArqTemporario(XML_Temp);
        }

        /// <summary>
        /// Deletes the file when it exists. Returns true when the file is missing or deleted, and
        /// false only when File.Delete throws an IOException, whose message goes to the console.
        /// Other exceptions are not caught here and reach the caller.
        /// </summary>
        private bool DeletaArqTemporario(string XML_Temp)
        {
            if (File.Exists(XML_Temp))
            {
                try
                {
                    File.Delete(XML_Temp);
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
}
