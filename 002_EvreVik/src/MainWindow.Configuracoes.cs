/*
 * Handles MainWindow's settings, registration, backup and ribbon shortcut actions. Most handlers
 * open a modal dialog whose Owner is this window's own Owner, and some reload shared state
 * afterwards (SharedVariables.apps, SharedList.appl, appr.ListConfigSQLite). The local SQLite row
 * marked preferencial='S' acts as the active connection: switching connections, scanning for the
 * server IP, PDV visibility and the e-mailed dump all read or write that row. Closing is allowed
 * only while PodeFechar is true, and it ends by stopping three timers and killing the process. The
 * ribbon backup and restore buttons run on the UI thread and act only when heServidor is true.
 */
using EvreVik.Custom_Dialog;
using EvreVik.PDV_Telas;
using EvreVik.Produtos;
using EvreVik.Relatorios;
using EvreVik.SpedContabil;
using Microsoft.Win32;
using Npgsql;
using Selects;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Remoting.Contexts;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ViewModel;

namespace EvreVik
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Loads the user's stored wallpaper into GridWallPaper. The worker thread does no loading
        /// itself: it posts an async lambda to the UI dispatcher, so the query and the brush
        /// assignment run on the UI thread. A null image leaves the current background in place,
        /// and any exception inside the posted lambda is swallowed by the empty catch.
        /// </summary>
        void CarregaPapelParede(int Id_User)
        {
            Thread thread = new Thread(delegate (object obj)
            {
                try
                {
                    // Marked as a background thread so it cannot keep the process alive if the
                    // application exits before the thread finishes.
                    Thread.CurrentThread.IsBackground = true;
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(async () =>
                    {
                        ImageBrush myBrush = new ImageBrush();
                        System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                        try
                        {
                            image.Source = await auxFoto.SelectPapelParede(SharedVariables.apps.StrConn, Id_User);
                            myBrush.ImageSource = image.Source;
                            // myBrush always receives the source, but the grid background changes
                            // only when the source is not null.
                            if (image.Source != null)
                                GridWallPaper.Background = myBrush;
                   }
                    catch (Exception)
                    { }

                    }));
                }
                catch (Exception ex)
                {
                    // Only an exception raised while queuing the work reaches this catch. Failures
                    // during the load itself are caught inside the posted lambda.
                    email.EnviaErro("CarregaPapelParede()", ex.ToString());
                }
            });
            thread.Start();

        }

        /*FECHA A TELA QUANDO NAO ESTIVER ATUALIZANDO O SISTMA*/
        private void ZALLENIX_Solutions_Closing(object sender, CancelEventArgs e)
        {
            // The close is refused, with a wait message, for as long as PodeFechar is false.
            if (PodeFechar == false)
            {
                // This branch runs only when PodeFechar is false, so !PodeFechar is always true
                // here and the close is always cancelled.
                e.Cancel = !PodeFechar;
                MessageBox.Show("Aguarde enquanto baixamos as atualização de seu sistema... Isso não vai demorar...", "Atualização do Sistema", MessageBoxButton.OK, MessageBoxImage.Information);

                return;
            }
            else
            {
                // Each timer is unhooked from its Tick handler and stopped before exit. The null
                // checks cover timers that were never created.
                if (dispatcherAtualizacao != null)
                {
                    dispatcherAtualizacao.Tick -= new EventHandler(dispatcherAtualizacao_Tick);
                    dispatcherAtualizacao.Stop();
                }
                if (dispatcherBuscaXML != null)
                {
                    dispatcherBuscaXML.Tick -= new EventHandler(dispatcherBuscaXML_Tick);
                    dispatcherBuscaXML.Stop();
                }
                if (dispatcherApiTelegram != null)
                {
                    dispatcherApiTelegram.Tick -= new EventHandler(dispatcherTelegramSSL_Tick);
                    dispatcherApiTelegram.Stop();
                }

                // When an update is pending, the updater executable in the AtualizadorFalcon
                // folder next to the binary is started. A start failure is only written to debug
                // output, and app.Trello is opened either way.
                if (TemAtualizacao == true)
                {
                    try
                    {
                        Process proc = Process.Start(AppDomain.CurrentDomain.BaseDirectory.ToString() + "AtualizadorFalcon\\AtualizadorPrinoMex.exe");
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message.ToString());
                    }

                    System.Diagnostics.Process.Start(app.Trello);

                }
                // Kills the current process at once instead of letting the close continue, so no
                // normal shutdown runs after this handler.
                System.Diagnostics.Process.GetCurrentProcess().Kill();

            }

        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the default mail client through the shell with a fixed mailto target.
            Process.Start("mailto:financeiro@vendor.example");
        }

        private void btnAscRemoto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts an external executable by bare file name, so it must be found through the
                // normal process search. If it cannot be started, nothing is shown to the user.
                Process.Start("AnyDesk.exe");
            }
            catch (Exception)
            {
                return;
            }
        }


        #region SOBRE E CONFIGURAÇÕES ------------------------------------------------------------
        private void btnSobre_Click(object sender, RoutedEventArgs e)
        {
            // Owner is set to this window's own Owner, not to this window. The same pattern is
            // used by every dialog opened below, and their empty result branches mean the dialog
            // result has no effect.
            Sobre config = new Sobre()
            {
                Owner = this.Owner
            };

            bool? result = config.ShowDialog();

            if (result == true)
            {
            }
        }

        /// <summary>
        /// The dialog saves the e-mail settings. Only a confirmed close triggers the reload below.
        /// </summary>
        private async void btnConfgEmail_Click(object sender, RoutedEventArgs e)
        {
            email_config EmailConfig = new email_config()
            {
                Owner = this.Owner
            };

            bool? result = EmailConfig.ShowDialog();

            if (result == true)
            {


                // Reloads the system configuration and copies the NF-e e-mail, password and
                // environment flag into SharedVariables.apps. If several rows come back, each row
                // overwrites the previous one, so the last row wins.
                SharedList.appl.ListConfigSistema = await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);
                foreach (var item in SharedList.appl.ListConfigSistema)
                {
                    SharedVariables.apps.EmailNFe = item.email_env_nfe;
                    SharedVariables.apps.EmailNFeSenha = item.email_nfe_senha;
                    // tpamb 1 sets NFeHomolocacao to false. Any other value, for example 2, sets
                    // it to true.
                    SharedVariables.apps.NFeHomolocacao = (item.tpamb == 1 ? false: true );

                }

            }


        }

        private void btnConfigSistema_Click(object sender, RoutedEventArgs e)
        {

            ConfigSistema EmailConfig = new ConfigSistema()
            {
                Owner = this.Owner
            };

            bool? result = EmailConfig.ShowDialog();

            if (result == true)
            {

                // Reloads the SQLite list first, so that the preferred row reflects what the
                // dialog just saved.
                BuscaConfigSQLite();

                // Only the exact value "N" in habilit_pdv hides both the PDV and the cash report
                // buttons. Any other value shows them.
                foreach (var item in appr.ListConfigSQLite.Where(x => x.preferencial.Equals("S"))) // Busca Pela conxão que esta sendo Usada numero 1
                {
                    if (item.habilit_pdv.Equals("N"))
                    {
                        rbPDV.Visibility = Visibility.Collapsed;
                        rbRelatCaixa.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        rbPDV.Visibility = Visibility.Visible;
                        rbRelatCaixa.Visibility = Visibility.Visible;
                    }
                }

            }

            // Runs whether or not the dialog was confirmed.
            OcultaTelaPorRamoAtividade();

        }

        #endregion

        /// <summary>
        /// After the users dialog confirms, the login grid is shown only if at least one user now
        /// exists (MaxIdUser above zero). The last used name from settings is prefilled.
        /// </summary>
        private async void RibbonMenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            Usuarios CadUser = new Usuarios()
            {
                Owner = this.Owner
            };

            bool? result = CadUser.ShowDialog();

            if (result == true)
            {
                if (await sUser.MaxIdUser(SharedVariables.apps.StrConn) > 0)
                {
                    GridLogin.Visibility = Visibility.Visible;
                    edtUser.Text = EvreVik.Properties.Settings.Default.ultimo_usuario;
                }

            }
        }

        private void rbPDV_Click(object sender, RoutedEventArgs e)
        {
            AbrirTelaPDV();
        }

        /// <summary>
        /// The PDV opens only when MaxIdUser returns a value above zero. Otherwise the user is
        /// warned and sent to the users dialog.
        /// </summary>
        private async void AbrirTelaPDV()
        {

            if (await sUser.MaxIdUser(SharedVariables.apps.StrConn) <= 0)
            {
                MessageBox.Show("Para poder usar o Módulo Frente de Caixa, você precisa ter pelo menos um usuário cadastrado. Cadastre um usuário para poder continuar.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Warning);

                Usuarios CadUser = new Usuarios()
                {
                    Owner = this.Owner
                };

                bool? result = CadUser.ShowDialog();

                if (result == true)
                {
                    if (await sUser.MaxIdUser(SharedVariables.apps.StrConn) > 0)
                    {
                        GridLogin.Visibility = Visibility.Visible;
                        edtUser.Text = EvreVik.Properties.Settings.Default.ultimo_usuario;
                    }

                }
                // Returns even when a user was just created, so the PDV does not open on this
                // call. A second click is needed.
                return;
            }


            PDV windown = new PDV()
            {
                Owner = this.Owner
            };

            // Shown modeless, so the main window stays usable while the PDV is open.
            windown.Show();


        }

        private void txtRazaoSocial_MouseUp(object sender, MouseButtonEventArgs e)
        {
            
            // Toggles the connection list on each click on the company name.
            if (myGridListaConex.IsVisible)
                myGridListaConex.Visibility = Visibility.Collapsed;
            else
                myGridListaConex.Visibility = Visibility.Visible;
        }

        // oculta o control quando hver um click
        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            // Both lost-focus handlers and the wallpaper click collapse the connection list.
            myGridListaConex.Visibility = Visibility.Collapsed;            
        }

        private void myGridListaConex_LostFocus(object sender, RoutedEventArgs e)
        {
            myGridListaConex.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// escolhe uma conexão ---------------------------------------------------------------------------         
        /// </summary>
        private async void myConexoes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is null when it is cleared or is not a ListConfigRegionais; in that
            // case nothing happens.
            ListConfigRegionais item = myConexoes.SelectedItem as ListConfigRegionais;

            if (item == null)
                return;

            // First clears the flag on every row, then marks the chosen id, so only the chosen row
            // stays preferred. If the first statement fails, nothing changes. If the second fails,
            // no row is marked.
            if (cr.Exec_SQLite("update ConfigGerais set preferencial='N';"))
            {
                if (cr.Exec_SQLite("update ConfigGerais set preferencial='S' where id = '" + item.id.ToString() + "';"))
                {
                    // Reloads the SQLite list before the company data and the activity-based
                    // visibility are reloaded, because both come after the switch.
                    BuscaConfigSQLite();
                    await CarregaMeusDados();

                    OcultaTelaPorRamoAtividade();

                    // The license count is fetched and stored. The login license check runs only
                    // when the count is above zero.
                    int Licencas = await BuscaLicenca();
                    await sGerais.AtualizaNumeroLicencas(Licencas);

                    if (Licencas > 0)
                        await VerificaLicencasTelaLogin();

                    // Tabs are closed and the list is hidden last, after the new connection's data
                    // has been loaded.
                    FechaTodasAbas();
                    myGridListaConex.Visibility = Visibility.Collapsed;
                    edtUser.Text = EvreVik.Properties.Settings.Default.ultimo_usuario;
                }
            }
        }

    
        private void GridWallPaper_MouseUp(object sender, MouseButtonEventArgs e)
        {
            myGridListaConex.Visibility = Visibility.Collapsed;
        }

        #region "CONFIGURAÇÃO PCP LINHA DE PRODUÇÃO ----------------------------------------- 
       
        private void rbCadLinhaProducao_Click(object sender, RoutedEventArgs e)
        {
            // Opens the production line dialog modally. Its result has no effect.
            pcp_cad_linhaProducao LinhaProducao = new pcp_cad_linhaProducao()
            {
                Owner = this.Owner
            };

            bool? result = LinhaProducao.ShowDialog();

            if (result == true)
            {
            }
        }

        #endregion

        #region CADASTRO E ASSOCIAÇÃO DE PROCESSOS ---------------------------
        private void rbCadProcessos_Click(object sender, RoutedEventArgs e)
        {
            // Opens the process registration dialog modally. Its result has no effect.
            pcp_processos CadProcessos = new pcp_processos()
            {
                Owner = this.Owner
            };

            bool? result = CadProcessos.ShowDialog();

            if (result == true)
            {
            }
        }
        #endregion

        #region Backup DataBase --------------------------------
        private void btnEnvDataBase_Click(object sender, RoutedEventArgs e)
        {
            CriaBackupEnvioEmail();

        }

        /// <summary>
        /// Dumps the preferred connection's database into a dated folder, replaces the dump with a
        /// zip of that folder, and opens the e-mail window to send it.
        /// </summary>
        void CriaBackupEnvioEmail()
        {
            string MyEmail = "backup@vendor.example";

            // Slashes cannot appear in folder names. For example, "12.345.678/0001-90" becomes
            // "12.345.678-0001-90".
            string myCNPJ = SharedVariables.apps.myCNPJ.Replace("/", "-");
            // ToShortDateString follows the current culture. With dd/MM/yyyy the name becomes
            // ZALLENIX_dd-MM-yyyy. Backups taken on the same day share this name and replace each
            // other.
            string NomeArquivo = "ZALLENIX_" + DateTime.Now.ToShortDateString().Replace("/", "-");
            // All three paths share the base ...\Backup_DataBase. CaminhoDump is the dated folder,
            // DumpPg is NomeArquivo.backup inside it, and ArqZip is NomeArquivo.zip next to the
            // folder.
            string DumpPg = SharedVariables.apps.PathMeusDocumentos + "\\ZALLENIX\\" + myCNPJ + "\\Backup_DataBase\\" + NomeArquivo + "\\" + NomeArquivo + ".backup";
            string CaminhoDump = SharedVariables.apps.PathMeusDocumentos + "\\ZALLENIX\\" + myCNPJ + "\\Backup_DataBase\\" + NomeArquivo;
            string ArqZip = SharedVariables.apps.PathMeusDocumentos + "\\ZALLENIX\\" + myCNPJ + "\\Backup_DataBase\\" + NomeArquivo + ".zip";

            // Passes both zip locations and the dump path to ApagaBackupAnterior before a new dump
            // is written.
            BancoDados.ClassBackUp.ApagaBackupAnterior(ArqZip, CaminhoDump + "\\" + NomeArquivo + ".zip", DumpPg);

            foreach (var item in appr.ListConfigSQLite.Where(x => x.preferencial.Equals("S"))) // Busca Pela conxão que esta sendo Usada numero 1
            {
                // One dump runs for each row marked preferencial='S', using that row's host, port,
                // database and credentials.
                bp.PostgreSqlDump(SharedVariables.apps.StrConn, myCNPJ, item.IpServer, item.Porta, item.DatabaseName, item.User_Id, item.senha, NomeArquivo);
                
            }

           
            try
            {
                // Waits one second, then zips the folder only if no zip exists beside it yet. The
                // zip is created outside the folder it packs; the dump is then deleted and the zip
                // moved inside, so the folder ends up holding only the zip.
                Thread.Sleep(1000);

                if (!File.Exists(ArqZip))
                {
                    ZipFile.CreateFromDirectory(CaminhoDump, ArqZip);
                }

                Thread.Sleep(500);

                if (File.Exists(DumpPg))
                  File.Delete(DumpPg);

                // File.Move throws if a zip with that name is already inside the folder. That
                // exception goes to the catch below.
                if (File.Exists(ArqZip))
                  File.Move(ArqZip, CaminhoDump + "\\" + NomeArquivo + ".zip");
            }
            catch (Exception ex)
            {
                // On any failure the error is reported through EnviaErro and a warning, and the
                // e-mail window is not opened.
                email.EnviaErro("CriaBackupEnvioEmail()", ex.ToString());
                MessageBox.Show("Não foi possível gerar o arquivo de backup!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            EmailEnvio windown = new EmailEnvio()
            {
                Owner = this.Owner
            };

            // The window is given the recipient, the name and the dated folder before it is shown
            // modally.
            windown.EnviarDataBase(MyEmail, NomeArquivo, SharedVariables.apps.PathMeusDocumentos + "\\ZALLENIX\\" + myCNPJ + "\\Backup_DataBase\\" + NomeArquivo, "DataBase");

            bool? result = windown.ShowDialog();

            if (result == true)
            {

            }


        }

        #endregion

        #region Sistema Test   ----------------------------------- 
        private void RbTeste_Click(object sender, RoutedEventArgs e)
        {
        }



        #endregion

        #region Configuração Central de Impostos ----------------------------------- 
        private void RbCentralImposto_Click(object sender, RoutedEventArgs e)
        {
            // Opens the tax center dialog modally. Its result has no effect.
            central_de_imposto CentralImposto = new central_de_imposto()
            {
                Owner = this.Owner
            };

            bool? result = CentralImposto.ShowDialog();

            if (result == true)
            {
            }

        }
        #endregion

        #region "Configuração credito imposto ----------------------------------- 
        private void RbConfigCreditoImposto_Click(object sender, RoutedEventArgs e)
        {
            // Opens the tax credit dialog modally. Its result has no effect.
            cad_credito_imposto CadCreImposto = new cad_credito_imposto()
            {
                Owner = this.Owner
            };

            bool? result = CadCreImposto.ShowDialog();

            if (result == true)
            {
            }

        }
        #endregion

        #region CONTAS CONTABILEIS --------------------------------
        private void rbContasContabeis_Click(object sender, RoutedEventArgs e)
        {
            // Opens the accounting accounts dialog modally. Its result has no effect.
            Cad_ContaContabil windows = new Cad_ContaContabil()
            {
                Owner = this.Owner
            };

            bool? result = windows.ShowDialog();

            if (result == true)
            {
            }
        }

        #endregion

        #region PERMISSÕES -------------------------------
        private void btnSQL_Click(object sender, RoutedEventArgs e)
        {
            // Opens the SQL command dialog modally. Its result has no effect.
            exec_comand_sql windows = new exec_comand_sql()
            {
                Owner = this.Owner
            };

            bool? result = windows.ShowDialog();

            if (result == true)
            {
            }
        }
        #endregion

        private async void btnPermUser_Click(object sender, RoutedEventArgs e)
        {
            UsuariosPermissao windows = new UsuariosPermissao()
            {
                Owner = this.Owner
            };

            bool? result = windows.ShowDialog();

            if (result == true)
            {
            }

            // Reloads the current user's screen permissions whatever the dialog result, then
            // setTelasPermicao applies them again.
            SharedList.appl.uPermissaoTelas = await sPermissao.ListaPermissaoTelas(SharedVariables.apps.StrConn, SharedVariables.apps.id_user);
            setTelasPermicao();
        }

        private void rbSpedFiscal_Click(object sender, RoutedEventArgs e)
        {
            // Opens the SPED Fiscal window modally. Its result has no effect.
            SpedFiscal windows = new SpedFiscal()
            {
                Owner = this.Owner
            };

            bool? result = windows.ShowDialog();

            if (result == true)
            {
            }
        }

        /// <summary>
        /// Lets through only the digit keys on the main row (D0–D9) and the numpad
        /// (NumPad0–NumPad9). Every other key is marked as handled.
        /// </summary>
        private void edtCNPJ_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var keyValue = Convert.ToInt32(e.Key);
            if (keyValue >= (int)Key.D0 && keyValue <= (int)Key.D9)
                e.Handled = false;
            else if ((int)(e.Key) >= (int)Key.NumPad0 && (int)(e.Key) <= (int)Key.NumPad9)
                e.Handled = false;
            else
                e.Handled = true;
        }

        private void edtCNPJ_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Backspace skips the mask, so deleting a separator does not immediately add it back.
            if (e.Key == Key.Back)
            {
            }
            else
            {
                if (e.Key == Key.Return)
                {
                    // Enter clicks btnMyCNPJ through a raised Click event. The mask below still
                    // runs for Enter and Tab.
                    btnMyCNPJ.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
                if (e.Key == Key.Tab)
                {
                    (sender as System.Windows.UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }

                #region mascara automatica ---------------------- 
                // The mask adds a separator when the text length hits 2, 6, 10 or 15. Typing
                // 12345678000190 gives "12.", then "12.345.", then "12.345.678/", then
                // "12.345.678/0001-", and then the last two digits.
                if (edtCNPJ.Text.Length == 2)
                {
                    edtCNPJ.Text = edtCNPJ.Text + ".";
                    edtCNPJ.Select(edtCNPJ.Text.Length, 0);
                }
                else if (edtCNPJ.Text.Length == 6)
                {
                    edtCNPJ.Text = edtCNPJ.Text + ".";
                    edtCNPJ.Select(edtCNPJ.Text.Length, 0);
                }
                else if (edtCNPJ.Text.Length == 10)
                {
                    edtCNPJ.Text = edtCNPJ.Text + "/";
                    edtCNPJ.Select(edtCNPJ.Text.Length, 0);
                }
                else if (edtCNPJ.Text.Length == 15)
                {
                    edtCNPJ.Text = edtCNPJ.Text + "-";
                    edtCNPJ.Select(edtCNPJ.Text.Length, 0);
                }
                #endregion
            }

        }

        private void edtCNPJ_LostFocus(object sender, RoutedEventArgs e)
        {
            
            // Strips the formatting before validating.
            string cnpj = Aux.SemFormatacao(edtCNPJ.Text);

            // Validation runs only when the stripped text is not an integer. All-digit text goes
            // straight to the formatting below.
            if (!Aux.IsInteiro(cnpj))
            {
                if (!Aux.ValidaCPF_CNPJ(cnpj))
                {
                    MessageBox.Show("O Valor informado não é um CNPJ ou CPF Válido!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }

            // Eleven digits are formatted as a CPF, for example 12345678901 becomes
            // 123.456.789-01. Any other non-empty text is formatted as a CNPJ, for example
            // 12345678000190 becomes 12.345.678/0001-90.
            if (edtCNPJ.Text.Replace(".", "").Replace("-", "").Replace("/", "").Length == 11)
            {
                edtCNPJ.Text = Convert.ToUInt64(edtCNPJ.Text.Replace(".", "").Replace("-", "").Replace("/", "")).ToString(@"000\.000\.000\-00");
            }
            else
            {
                if (!edtCNPJ.Text.Trim().Equals(""))
                {
                    edtCNPJ.Text = Convert.ToUInt64(edtCNPJ.Text.Replace(".", "").Replace("-", "").Replace("/", "")).ToString(@"00\.000\.000\/0000\-00");
                }
            }
                // Focus moves to the OK button after formatting.
                btnMyCNPJ.Focus();
        }

        /// <summary>
        /// GridAtivacao's OK (Enter in edtCNPJ clicks it too): registers the CNPJ with the maker
        /// (classWebBuscaLicenca.CadClifor), then takes Meu Cadastro's activation step with it. The
        /// next start's BuscaLicenca compares the key written with the maker's record and decides.
        /// </summary>
        private async void btnMyCNPJ_Click(object sender, RoutedEventArgs e)
        {
            if (!Aux.ValidaCPF_CNPJ(edtCNPJ.Text))
            {
                MessageBox.Show("O Valor informado não é um CNPJ ou CPF Válido!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Formatted as the company registration holds it (00.000.000/0000-00 or 000.000.000-00).
            SharedVariables.apps.myCNPJ = Aux.FormatCNPJ(Aux.FormatCPF(edtCNPJ.Text.Trim()));

            // Registration is awaited before AtivaMeuCNPJ runs, so activation happens only after
            // CadClifor completes.
            await wLicencas.CadClifor(SharedVariables.apps.StrConn, SharedVariables.apps.appVersao);
            AtivaMeuCNPJ();
        }

        #region "TREINAMENTO VideoAulas --------------------------------
        // Abre o navegador e manda os canais de uma dos videos para duvidas!
        private void TextBlock_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // Opens app.Trello through the shell.
            System.Diagnostics.Process.Start(app.Trello);
        }
        #endregion

        private void btnExcAtualiza_Click(object sender, RoutedEventArgs e)
        {
            // Hides the update notice and opens app.Trello.
            GridTemAtualizacao.Visibility = Visibility.Collapsed;

            System.Diagnostics.Process.Start(app.Trello);


        }

        private void BancosCarteiras_Click(object sender, RoutedEventArgs e)
        {
            // Opens the banks and wallets dialog modally. Its result has no effect.
            BancoCarteira CadBancosCarteiras = new BancoCarteira()
            {
                Owner = this.Owner
            };

            bool? result = CadBancosCarteiras.ShowDialog();

            if (result == true)
            {
            }
        }

        #region "IMPORTAÇÃO MANUAL DE NOTA DE ENTRADA - "
        private void rbImpNFeManual_Click(object sender, RoutedEventArgs e)
        {
            // Opens the manual incoming invoice import modally. Its result has no effect.
            ImportManualNF ImportNFManual = new ImportManualNF()
            {
                Owner = this.Owner
            };

            bool? result = ImportNFManual.ShowDialog();

            if (result == true)
            {
            }
        }
        #endregion

        private void txtMeuCadastro_MouseUp(object sender, MouseButtonEventArgs e)
        {
            AbreMeuCadastro();
        }

        #region "PET CONFIGURAÇÂO ---------------------------------
        private void rbGrupoPet_Click(object sender, RoutedEventArgs e)
        {
            // The four pet dialogs below are opened modally, and their results have no effect.
            PetGrupo windows = new PetGrupo()
            {
                Owner = this.Owner
            };

            bool? result = windows.ShowDialog();

            if (result == true)
            {
            }
        }

        private void rbEspeciePet_Click(object sender, RoutedEventArgs e)
        {
            PetEspecie windows = new PetEspecie()
            {
                Owner = this.Owner
            };

            bool? result = windows.ShowDialog();

            if (result == true)
            {
            }
        }

        private void rbRacaPet_Click(object sender, RoutedEventArgs e)
        {
            PetRaca windows = new PetRaca()
            {
                Owner = this.Owner
            };

            bool? result = windows.ShowDialog();

            if (result == true)
            {
            }
        }

        private void rbConfigPet_Click(object sender, RoutedEventArgs e)
        {
            PetConfiguracao windows = new PetConfiguracao()
            {
                Owner = this.Owner
            };

            bool? result = windows.ShowDialog();

            if (result == true)
            {
            }
        }

        #endregion

        private void rbCompProduto_Click(object sender, RoutedEventArgs e)
        {
            // Opens the product cost composition dialog modally. Its result has no effect.
            ComposicaoCustoProduto windows = new ComposicaoCustoProduto()
            {
                Owner = this.Owner
            };

            bool? result = windows.ShowDialog();

            if (result == true)
            {
            }
        }

        private void btnOkNotif_Click(object sender, RoutedEventArgs e)
        {
            // Closes the notice and sets Notificar to false.
            GridRedeWifi.Visibility = Visibility.Collapsed;
            SharedVariables.apps.Notificar = false;
        }

        private void txtNossoWhats_MouseUp(object sender, MouseButtonEventArgs e)
        {
            String targetURL = "https://api.whatsapp.com/send?phone=5500000000000&text=Olá";

            try
            {
                // Opens the URL through the shell. If the shell raises Win32Exception, the URL is
                // passed as an argument to IExplore.exe instead. The same fallback is used by the
                // other link handlers.
                Process.Start(targetURL);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                Process.Start("IExplore.exe", targetURL);
            }
        }

        private async void btnConfigTelegram_Click(object sender, RoutedEventArgs e)
        {
            TelegramConfig windows = new TelegramConfig()
            {
                Owner = this.Owner
            };

            // PararRecebimento stays true while the dialog is open. It is cleared only after
            // ListUserGram has been reloaded.
            SharedVariables.apps.PararRecebimento = true;
            bool? result = windows.ShowDialog();

            if (result == true)
            {
            }

            SharedList.appl.ListUserGram = await AuxTelegram.UsuariosTelegram(SharedVariables.apps.StrConn);
            SharedVariables.apps.PararRecebimento = false;
        }

        private void RibbonMenuItemVideoAula_Click(object sender, RoutedEventArgs e)
        {
            // The Tag text uses "*" where the URL needs "&". For example, "a?x=1*y=2" becomes
            // "a?x=1&y=2".
            String targetURL = ((System.Windows.Controls.Ribbon.RibbonMenuItem)sender).Tag.ToString().Replace("*", "&"); 

            try
            {
                Process.Start(targetURL);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                Process.Start("IExplore.exe", targetURL);
            }
        }

        private void btnRestaurarBackUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Restores only when heServidor is true. The file dialog starts in the same
                // Backup_DataBase folder that the e-mailed backup uses.
                if (SharedVariables.apps.heServidor == true)
                {
                    BancoDados.ClassRestaurarBackup rb = new BancoDados.ClassRestaurarBackup();
                    OpenFileDialog ofd = new OpenFileDialog();
                    // The progress indicator is shown before the file dialog. It is hidden after a
                    // cancel, after a restore, or in the catch.
                    ProgresAguradar.Visibility = Visibility.Visible;
                    var path = SharedVariables.apps.PathMeusDocumentos + "\\ZALLENIX\\" + SharedVariables.apps.myCNPJ.Replace("/", "-") + "\\Backup_DataBase";
                    ofd.InitialDirectory = path;
                    ofd.Filter = "Arquivo de Backup(*.zip;*.backup)|*.zip;*.backup|All files (*.*)|*.*";
                    bool? result = ofd.ShowDialog();
                    if (result == true)
                    {
                        if (rb.RestauraBackup(ofd.FileName))
                            MessageBox.Show("O backup foi restaurado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        else
                            MessageBox.Show("O backup não foi restaurado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Runs after the message whether the restore succeeded or not.
                        AtualizaBancoDados();
                        ProgresAguradar.Visibility = Visibility.Collapsed;

                    }
                    else
                    {
                        ProgresAguradar.Visibility = Visibility.Collapsed;
                    }


                }
                else
                {
                    MessageBox.Show("Um Backup só pode ser restaurado pelo computador que é o servidor!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);

                }
            }
            catch (Exception ex)
            {
                email.EnviaErro("btnRestaurarBackUp_Click()", ex.ToString());
                ProgresAguradar.Visibility = Visibility.Collapsed;                  
            }
             

        }
              

        private void btnCriar_Click(object sender, RoutedEventArgs e)
        {
            // AllowUIToUpdate lets the progress indicator render before CriaBackUpZip blocks the
            // UI thread.
            ProgresAguradar.Visibility = Visibility.Visible;
            AllowUIToUpdate();
            try
            {
                  
            if (SharedVariables.apps.heServidor == true)
            {

                    BancoDados.ClassBackUp bc = new BancoDados.ClassBackUp();
                    bc.CriaBackUpZip();
                    MessageBox.Show("O Backup foi realizado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Um Backup só pode ser criado pelo computador que é o servidor!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {

                email.EnviaErro("btnCriar_Click()", ex.ToString());
                MessageBox.Show("Não foi possível realizar o backup!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Warning);
               
            }
            
               // Reached on every path, because the catch does not return.
               ProgresAguradar.Visibility = Visibility.Collapsed;
 
        }

        /// <summary>
        /// Pushes a nested dispatcher frame that ends through a callback queued at Render priority,
        /// so pending work at that priority or higher, including rendering, is processed first. The
        /// Background Invoke then blocks until queued work above Background priority has run.
        /// </summary>
        private void AllowUIToUpdate()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new DispatcherOperationCallback(delegate (object parameter)
            {
                frame.Continue = false;
                return null;
            }), null);

            Dispatcher.PushFrame(frame);
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        private void btnPlanos_Click(object sender, RoutedEventArgs e)
        {
            // Opens the plans page, with the same shell and IExplore.exe fallback.
            String targetURL = "https://vendor.example/#";

            try
            {
                Process.Start(targetURL);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                Process.Start("IExplore.exe", targetURL);
            }
        }

        private void btnMercadoLivre_Click(object sender, RoutedEventArgs e)
        {
            //abre o link do mercadoLivre
            String targetURL = "https://produto.mercadolivre.com.br/MLB-1740307261-frente-de-caixa-controle-de-estoque-pdv-clientes-_JM#backend=item_decorator&backend_type=function&client=history-polycard"; 

            try
            {
                // Opens the marketplace listing, with the same fallback.
                Process.Start(targetURL);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                Process.Start("IExplore.exe", targetURL);
            }
        }

        private void BandeiraCartao_Click(object sender, RoutedEventArgs e)
        {
            // Opens the card brands dialog modally. Its result has no effect.
            BandeirasCartao windows = new BandeirasCartao()
            {
                Owner = this.Owner
            };

            bool? result = windows.ShowDialog();

            if (result == true)
            {
            }

        }

        /// <summary>
        /// Reads the consent text from TermoAceiteLGPD\SSL_LGPD.txt under the base directory and
        /// shows it. A missing file throws out of this method.
        /// </summary>
        private void LGPD()
        {
            var executableDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            string text = System.IO.File.ReadAllText(executableDirectory + "\\TermoAceiteLGPD\\SSL_LGPD.txt");
            txtLGPD.Text = text;
            GridLGPD.Visibility = Visibility.Visible;
        }

        private async void btnAceiteLGPD_Click(object sender, RoutedEventArgs e)
        {

            GridLGPD.Visibility = Visibility.Collapsed;


            // Without a company name, no acceptance is recorded. The message is shown and the
            // server scan starts without being awaited.
            if (string.IsNullOrEmpty(SharedVariables.apps.myRazaoSocial))
            {
                msgCadMeusDados.Visibility = Visibility.Visible;
                BuscaConnServidor();
                return;
            }

            // Stores the acceptance on the clifor row whose id_clifor is '-1'. The update result
            // is not used.
            string SQL = "update clifor set lgpd_aceite = true where id_clifor ='-1';";
            if (await Update.ExcSql(SharedVariables.apps.StrConn, SQL))
            {                 

            }

        }

        private async void BuscaConnServidor()
        {
            // The local address is read before the scan, so a match with the found server can be
            // detected.
            string IpLocal = PortScannerIP.GetLocalIPAddress();
            GridProgresIP.Visibility = Visibility.Visible;

            // Scans the network for the port from settings (converted with Aux.StringToInt) and
            // reports progress on ProgresIP.
            string IP = await PortScannerIP.ScanIpNetworkAsync(ProgresIP, Aux.StringToInt(EvreVik.Properties.Settings.Default.Porta));

            //encotnou o ip do server
            if (!string.IsNullOrEmpty(IP))
            {
                
                //se o ip for igual ao do computador
                if (IP.Equals(IpLocal))
                    IP = "localhost";

                // Writes the IP only to the preferred row. If no IP was found, nothing is written
                // and only the progress grid is hidden.
                if (cr.Exec_SQLite("Update ConfigGerais set IpServer ='" + IP + "' where preferencial ='S';"))
                {
                    BuscaConfigSQLite();
                    msgCadMeusDados.Visibility = Visibility.Collapsed;
                    MessageBox.Show("Conexão com o Banco de dados configurada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            } 

            GridProgresIP.Visibility = Visibility.Collapsed;

        }

        private void btnCancelarLGPD_Click(object sender, RoutedEventArgs e)
        {
            // Close goes through the Closing handler. It is refused while PodeFechar is false;
            // otherwise the process is killed.
            this.Close();
        }

        private void rbProduto_Click(object sender, RoutedEventArgs e)
        {
            // Both the ribbon button and the gallery pass their sender to AbreTelaCadProduto.
            AbreTelaCadProduto(sender);
        }

        private void galaryProduto_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }

        private void glCadProduto_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            AbreTelaCadProduto(sender);
        }

        private void rbDefImpostoPadrao_Click(object sender, RoutedEventArgs e)
        {
            // Opens the default tax dialog modally. Its result has no effect.
            ImpostoPadrao ipad = new ImpostoPadrao()
            {
                Owner = this.Owner
            };

            bool? result = ipad.ShowDialog();

            if (result == true)
            {
            }
        }

        /// <summary>
        /// Abre a tela de cadastromDE Conta Corrente ---------------------------
        /// </summary>
        private void ContaCorrente_Click(object sender, RoutedEventArgs e)
        {
            // Opens the checking account dialog modally. Its result has no effect.
            BancoCadConta Conta = new BancoCadConta()
            {
                Owner = this.Owner
            };

            bool? result = Conta.ShowDialog();

            if (result == true)
            {
            }
        }

        /// <summary>
        /// Define um periodo para emitir xml de notas ------------------------------
        /// </summary>
        private void rbXMLNotas_Click(object sender, RoutedEventArgs e)
        {
            // Opens the period dialog for note XML modally. Its result has no effect.
            NotasPeriodo notasPeriodo = new NotasPeriodo()
            {
                Owner = this.Owner
            };

            bool? result = notasPeriodo.ShowDialog();

            if (result == true)
            {
            }
        }
    }
}
