/*
 * Checks this installation's license against a web service, mirrors the result into the local
 * database, and drives the main window's trial, block, activation and update screens from it.
 * BuscaLicenca writes an encrypted "CNPJ|type|SIM/NÃO|count" string into aux_zallenix, reads it
 * back through sGerais.ListVersao, then decrypts and splits it to decide what to show. Updates are
 * downloaded by BaixaAtualizacao, tracked by DownloadAtualizacaoChanged, and polled again by a
 * 15-minute DispatcherTimer when none is pending. BuscaConfigSQLite loads the local SQLite
 * connection profiles, applies the preferential one and builds SharedVariables.apps.StrConn, which
 * every other method here uses for its queries. Most state is shared through the static
 * SharedVariables.apps fields and the window's own flags.
 */
using EvreVik;
using EvreVik.Selects;
using EvreVik.Telegram;
using Newtonsoft.Json;
using Npgsql;
using SharedList;
using SharedVariables;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ViewModel;
using Selects;
using Microsoft.Win32;
using System.Xml.Serialization;
using FastReport;
using System.Printing;
using Dropbox.Api;
using System.Drawing.Printing;
using System.IO.Compression;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using System.Windows.Resources;
using System.Printing.Interop;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns the license count of the last record processed. It returns 0 when there are no
        /// records or an exception is caught and logged, and -1 as soon as a stored license row has
        /// an empty comprado value. For example, a record whose num_licencas is empty is counted as
        /// "3" and returns 3.
        /// </summary>
        private async Task<int> BuscaLicenca()
        {
            DateTime Hoje = DateTime.Now;
            int numLicenca = 0;
            try
            {
                string url = await wLicencas.BuscaURLDownload();
                 if (!string.IsNullOrEmpty(url))
                {
                    SharedVariables.apps.UrlAtualizador = url;
                    // A directory-style URL needs a trailing slash because BaixaAtualizacao
                    // appends the version folder and file name to it. URLs containing "dropbox"
                    // are left untouched because BaixaAtualizacao uses them unchanged as the full
                    // file address.
                    if (!SharedVariables.apps.UrlAtualizador.EndsWith("/") && !SharedVariables.apps.UrlAtualizador.Contains("dropbox"))
                    {
                        SharedVariables.apps.UrlAtualizador = SharedVariables.apps.UrlAtualizador + "/";
                    }
                }

                // Each record from the service is processed in turn, and the decisions below act
                // on the window for each one, so with several records the last one decides the
                // final screen state.
                ObservableCollection<EvreVik.classWebServiceRestFull.classWebBuscaLicenca.ListLicenca> ListaLicenca = await wLicencas.SelectInfo();
                foreach (var c in ListaLicenca)
                {
                    // A null key is turned into "" so that the Equals and Contains calls below
                    // cannot throw.
                    if (string.IsNullOrEmpty(c.chave_secreta)) c.chave_secreta = "";
                    
                    SharedVariables.apps.chaveSecretaRecebida = c.chave_secreta;
                    // A key that differs from the local one zeroes the license count and clears
                    // the local key. "SEM INTERNET" is the offline marker and is excluded.
                    // AdjLicencas then finds an empty chaveSecreta and opens the activation
                    // screen.
                    if (!c.chave_secreta.Equals(SharedVariables.apps.chaveSecreta) && !c.chave_secreta.Equals("SEM INTERNET"))
                    {
                        c.num_licencas = "0";
                        SharedVariables.apps.chaveSecreta = "";
                        AdjLicencas(c.num_licencas,c.tipo_versao);
                    }

                    //Verifica se tem licenca e atualiza o banco local para manter sempre atualizado com o servidor...
                    //Deu problema, tive que colocar para só atualizar quando estiver conectado...
                    if (c.comprado && !c.chave_secreta.Equals("SEM INTERNET"))
                    {
                        // The encrypted value is concatenated into a SQL literal, so single quotes
                        // are doubled. The field order must stay CNPJ, type, SIM/NÃO, count,
                        // because it is later split on '|' and read by index 0 to 3.
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update aux_zallenix set comprado='" + cp.Encrypt(SharedVariables.apps.myCNPJ + "|" + c.tipo_versao + "|SIM|" + c.num_licencas).Replace("'", "''") + "';");
                    }

                    if (!c.comprado && !c.chave_secreta.Equals("SEM INTERNET"))
                    {
                        // For unpurchased licenses, only a nonzero count is written, so a count of
                        // 0 leaves the previously stored value in place. The positive and negative
                        // branches write the same string.
                        if (Aux.StringToInt(c.num_licencas) > 0)
                        {
                            await Update.ExcSql(SharedVariables.apps.StrConn, "update aux_zallenix set comprado='" + cp.Encrypt(SharedVariables.apps.myCNPJ + "|" + c.tipo_versao + "|NÃO|" + c.num_licencas).Replace("'", "''") + "';");
                        }
                        if (Aux.StringToInt(c.num_licencas) < 0)
                        {
                            await Update.ExcSql(SharedVariables.apps.StrConn, "update aux_zallenix set comprado='" + cp.Encrypt(SharedVariables.apps.myCNPJ + "|" + c.tipo_versao + "|NÃO|" + c.num_licencas).Replace("'", "''") + "';");
                        }
                    }
                    string[] Licenca=null;
                    // Reloads the local version row so that the value just written is what gets
                    // decrypted. Licenca ends up holding the fields of the last row in the list.
                    await sGerais.ListaVersao(SharedVariables.apps.StrConn);
                    if (sGerais.ListVersao != null)
                    {
                        foreach (ClassVersao v in sGerais.ListVersao)
                        {
                            // An empty comprado column shows the fraud grid and leaves the method
                            // at once. This skips any remaining records and the ribbon-button
                            // adjustment at the end.
                            if (string.IsNullOrEmpty(v.comprado))
                            {
                                GridFraude.Visibility = Visibility.Visible;
                                return -1;
                            }
                            Licenca = cp.Decrypt(v.comprado).Split('|');
                        }
                        //Verifica se é versão de teste, se for aproveita esse for para abrir a tela correta!...
                        if (Licenca[0].Equals(SharedVariables.apps.myCNPJ) && Licenca[1].Equals("L") && Licenca[2].Equals("NÃO"))
                        {
                            // dias counts whole calendar days from the registration date.
                            // Registered 27 days ago gives 27, which falls under "> 25": the text
                            // reads "EM 3 DIAS" and the bar turns red. At 31 days, an unpurchased
                            // license gets Licenca[3] = "-1", which later triggers the block and
                            // rules out the offline counter below.
                            Hoje = DateTime.Now.Date; int dias = Hoje.Subtract(c.datacadastro.Date).Days;
                            //Bloqueia caso tenha expirado o prazo de 30 dias.
                            if (dias > 30)
                            {
                                txtAvisoBloqueio.Text = "SUA VERSÃO DE TESTE ESPIROU, NÃO DEIXE DE USAR, FAÇA A COMPRA DO FALCON ERP";
                                gdBarraStatus.Background = Brushes.Red;
                                if (!c.comprado) Licenca[3] = "-1";
                            }
                            else if (dias > 25)
                            {
                                txtAvisoBloqueio.Text = "SUA VERSÃO DE TESTE ESPIRA EM " + (30 - dias) + " DIAS, NÃO DEIXE DE USAR, FAÇA A COMPRA DO FALCON ERP";
                                gdBarraStatus.Background = Brushes.Red;
                            }
                            else if (dias > 20)
                            {
                                txtAvisoBloqueio.Text = "SUA VERSÃO DE TESTE ESPIRA EM " + (30 - dias) + " DIAS, NÃO DEIXE DE USAR, FAÇA A COMPRA DO FALCON ERP";
                                gdBarraStatus.Background = Brushes.OrangeRed;
                            }
                            else
                            {
                                txtAvisoBloqueio.Text = "SUA VERSÃO DE TESTE ESPIRA EM " + (30 - dias) + " DIAS...";
                            }
                            
                        }
                        // Offline trial use with a non-negative count increments verif_ssl_net
                        // whenever the stored modification day-of-month differs from today's.
                        // AtualizaBancoDados shows the fraud grid once this counter passes 150 and
                        // resets it when online.
                        if (c.chave_secreta.Equals("SEM INTERNET") && Licenca[1].Equals("L") && Licenca[2].Equals("NÃO") && Aux.StringToInt(Licenca[3]) > -1)
                        {
                            
                            SemInternet = true;
                            int dia = DateTime.Now.Day;
                            if (sGerais.ListVersao != null)
                            {
                                foreach (ClassVersao v in sGerais.ListVersao)
                                {
                                    if (Licenca[0].Equals(SharedVariables.apps.myCNPJ))
                                    {
                                        if (v.data_ultima_modificacao.Day != dia)
                                        {
                                            await Update.ExcSql(SharedVariables.apps.StrConn, "update aux_zallenix set verif_ssl_net = verif_ssl_net+1");
                                        }
                                    }
                                }
                            }
                        }
                        else if (c.chave_secreta.Contains("CNPJ-NAO CADASTRADO"))
                        {
                            // A key containing "CNPJ-NAO CADASTRADO" means the server has no
                            // client record, so one is registered with the local connection and
                            // app version.
                            await wLicencas.CadClifor(SharedVariables.apps.StrConn, SharedVariables.apps.appVersao);
                        }

                        else
                        {
                            //Verifica da versão da nuvem com o da máquina e atualiza se a da maquina for maior...
                            string[] wsVersao = c.versao.Split('.');
                            // The major version is compared as an integer. Minor and patch are
                            // joined as "minor.patch" and compared through
                            // Aux.ConverterParaDecimal. Both strings need at least three
                            // dot-separated parts.
                            string[] aVersao = SharedVariables.apps.appVersao.Split('.');
                            if (Aux.StringToInt(aVersao[0])> Aux.StringToInt(wsVersao[0]) || Aux.ConverterParaDecimal(aVersao[1]+"."+ aVersao[2]) > Aux.ConverterParaDecimal(wsVersao[1]+"."+ wsVersao[2]))
                            {
                                // Pushing the local version to the server is skipped when
                                // MAC_Beldaren equals either of the two listed values.
                                if (!SharedVariables.apps.MAC_Beldaren.Equals("0A1B2C3D") && !SharedVariables.apps.MAC_Beldaren.Equals("4E5F6A7B"))
                                {
                                    // Writes the newer local version to the client's server record
                                    // and clears its atualizar flag. c.versao is then set locally
                                    // so the update check below sees the same version.
                                    await wLicencas.wsEnviaSQL("update clifor set atualizar = 'F', versao='" + SharedVariables.apps.appVersao.Replace("'", "''") + "' where id='" + c.id + "';");
                                    c.versao = SharedVariables.apps.appVersao;
                                }
                            }

                                //Verifica se tem atualizações!
                                if (c.atualizar && !c.versao.Equals(VersaoAtual))
                            {
                                VersaoNoServidor = c.versao;
                                TemAtualizacao = true;
                                var T = BaixaAtualizacao();
                            }
                            else
                            {
                                // With no update pending, this timer re-queries the service every
                                // 15 minutes. Its tick stops it once the progress bar reaches 100.
                                dispatcherAtualizacao = new DispatcherTimer();
                                dispatcherAtualizacao.Tick += dispatcherAtualizacao_Tick;
                                dispatcherAtualizacao.Interval = new TimeSpan(0, 15, 0);
                                dispatcherAtualizacao.Start();
                            }

                            // A missing version type is treated as "L". HabilitaPDVModoLite relies
                            // on this value, so it must be set first.
                            SharedVariables.apps.TipoVersao = string.IsNullOrEmpty(c.tipo_versao) ? "L" : c.tipo_versao;
                            HabilitaPDVModoLite();
                            AdjLicencas(c.num_licencas, c.tipo_versao);
                        }
                        if (string.IsNullOrEmpty(c.num_licencas))
                        {
                            c.num_licencas = "3";
                        }
                        numLicenca = Aux.StringToInt(c.num_licencas);

                        // diff1 keeps the time of day, unlike dias above, so its Days can be one
                        // lower. Registered yesterday at 18:00 and checked today at 09:00 gives
                        // dias 1 but diff1.Days 0.
                        Hoje = DateTime.Now; TimeSpan diff1 = Hoje.Subtract(c.datacadastro);
                        
                        //Verifica se é versão de teste, se for aproveita esse for para abrir a tela correta!...
                        CriaPix();
                        // The PIX payment grid is shown for an unpurchased trial of this CNPJ.
                        // Past 30 days it is replaced by the expired grid, login and activation
                        // are hidden, and the block is also sent to the server.
                        if (Licenca[0].Equals(SharedVariables.apps.myCNPJ) && Licenca[1].Equals("L") && Licenca[2].Equals("NÃO"))
                        {
                            GridPixPrincipal.Visibility = Visibility.Visible;
                            //Bloqueia caso tenha expirado o prazo de 30 dias.
                            if (diff1.Days > 30)
                            {
                                GridExpirou.Visibility = Visibility.Visible;
                                GridPixPrincipal.Visibility = Visibility.Hidden;
                                GridLogin.Visibility= Visibility.Hidden;
                                GridAtivacao.Visibility= Visibility.Hidden;
                                await wLicencas.BloqueiaLicencasNoWs(c.id);
                            }
                        }
                        else if (Licenca[0].Equals(SharedVariables.apps.myCNPJ) && Licenca[1].Equals("L") && Licenca[2].Equals("SIM"))
                        {
                            GridPixPrincipal.Visibility = Visibility.Hidden;
                        }
                        // A negative count, either stored locally or received from the server,
                        // blocks the application in the same way as an expired trial.
                        if (Aux.StringToInt(Licenca[3]) < 0 || Aux.StringToInt(c.num_licencas) < 0)
                        {
                            GridExpirou.Visibility = Visibility.Visible;
                            GridPixPrincipal.Visibility = Visibility.Hidden;
                            GridLogin.Visibility = Visibility.Hidden;
                            GridLicenca.Visibility = Visibility.Hidden;
                            await wLicencas.BloqueiaLicencasNoWs(c.id);
                        }
                    }
                    // Cleared per record so the next record decodes its own row.
                    Licenca = null;
                }

                // The rbCompProduto button depends on RamoAtividade and TipoVersao. For "C" with
                // "L" it is hidden only when TipoComercio is neither 2 nor 3, and any other
                // combination leaves its visibility unchanged.
                if (SharedVariables.apps.RamoAtividade.Equals("I") && SharedVariables.apps.TipoVersao.Equals("F"))
                {
                    rbCompProduto.Visibility = Visibility.Hidden;
                }
                else if (SharedVariables.apps.RamoAtividade.Equals("I") && SharedVariables.apps.TipoVersao.Equals("L"))
                {
                    rbCompProduto.Visibility = Visibility.Visible;
                }
                else if (SharedVariables.apps.RamoAtividade.Equals("C") && SharedVariables.apps.TipoVersao.Equals("L"))
                {
                    if (SharedVariables.apps.TipoComercio != 2 && SharedVariables.apps.TipoComercio != 3)
                    {
                        rbCompProduto.Visibility = Visibility.Hidden;
                    }
                }

            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message.ToString());
            }
            
            return numLicenca;
        }
        /// <summary>
        /// Acts only for version type "L". It enables PDV in the preferential SQLite profile and
        /// shows the PDV and cash-report buttons only when that update reports success. Exceptions
        /// are swallowed, leaving the buttons as they were.
        /// </summary>
        private void HabilitaPDVModoLite()
        {
            if (!SharedVariables.apps.TipoVersao.Equals("L")) return;
            try
            {
            if (cr.Exec_SQLite("update ConfigGerais set habilit_pdv ='S' where preferencial='S';"))
            {
               rbPDV.Visibility = Visibility.Visible;
                rbRelatCaixa.Visibility = Visibility.Visible;
            }
            }
            catch (Exception)
            {
                
            }
            
        }

        /// <summary>
        /// Encodes the PIX field as a 200x200 QR code with no margin. The GDI bitmap is disposed
        /// after being converted into the WPF image source.
        /// </summary>
        private void CriaPix()
        {
            var qrCodeWriter = new ZXing.BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new ZXing.Common.EncodingOptions
                {
                    Height = 200,
                    Width = 200,
                    Margin = 0
                },
            };
            using (var bitmap = qrCodeWriter.Write(PIX))
            {
                imgPIX.Source = auxFoto.ConvertBitmap(bitmap);
            }
        }
        /// <summary>
        /// The new thread only queues work on the UI dispatcher, so the query and the message boxes
        /// run on the UI thread.
        /// </summary>
        private void VerificaVencidos()
        {
            new System.Threading.Thread(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(async () =>
                {
                    EvreVik.Selects.SelectRastoProduto sRastro = new Selects.SelectRastoProduto();
                    DateTime dt = await sRastro.VerificaSeTemProdVencendo(SharedVariables.apps.StrConn);
                    // A returned date more than 20 years ahead ends the check without any message
                    // or tab.
                    if (dt.Date.Year > DateTime.Now.Year + 20) return;
                    // A past date reports expired products, and a future date reports products
                    // close to expiry. A date equal to today shows neither message but still opens
                    // the tab.
                    if (dt.Date<DateTime.Now.Date) MessageBox.Show("Você possui produtos vencidos! Verifique para remover do estoque e da tabela de controle!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    if (dt.Date> DateTime.Now.Date) MessageBox.Show("Você possui produtos com data de validade próxima do vencimento!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    // The traceability tab is opened with DataVct set 30 days before the returned
                    // date.
                    DataVct = dt.Date.AddDays(-30);
                    NovaAba("ProdutoRastreabilidade", null);
                }));
            }).Start();
        }
        /// <summary>
        /// Each tick first runs the backup check. The timer stops for good once the download
        /// progress has reached 100; otherwise the service is polled and a flagged update is
        /// downloaded.
        /// </summary>
        private async void dispatcherAtualizacao_Tick(object sender, EventArgs e)
        {
            backUp.VerificaParaFazerBackup();
            if (progressBarAtulizacao.Value == 100)
            {
                dispatcherAtualizacao.Stop();
                return;
            }
            ObservableCollection<EvreVik.classWebServiceRestFull.classWebBuscaLicenca.ListLicenca> ListaLicenca = await wLicencas.SelectInfo();
            foreach (var c in ListaLicenca)
            {
                //Verifica se tem atualizações!
                if (c.atualizar && !c.versao.Equals(VersaoAtual))
                {
                    VersaoNoServidor = c.versao;
                    TemAtualizacao = true;
                    var T = BaixaAtualizacao();
                }
            }

        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the screen is locked when the count is negative
        /// with a real user (id_user not -1), or whenever the local key is empty. For example, Qtd
        /// "-2" with id_user -1 and key "abc" does not lock, while any Qtd with an empty key does.
        /// </summary>
        private void AdjLicencas( string Qtd, string tipo_versao )
        {
            try
            {
                int licencaAtual = Aux.StringToInt(Qtd);
                if (licencaAtual < 0 && (SharedVariables.apps.id_user != -1) || string.IsNullOrEmpty(SharedVariables.apps.chaveSecreta))
                {
                    new System.Threading.Thread(() =>
                    {
                        System.Threading.Thread.CurrentThread.IsBackground = true;
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            // Runs on the dispatcher: it hides login, disables the ribbon, and
                            // shows activation only if the expired grid is not already up.
                            if (GridLogin.IsVisible) GridLogin.Visibility = Visibility.Hidden;
                            myRibbon.IsEnabled = false;
                            //Verifica se não expirou para não mostrar tela de desbloqueio
                            if (!GridExpirou.IsVisible) GridAtivacao.Visibility = Visibility.Visible;
                            VerificaSeTemBoleto();
                        }));
                    }).Start();


                }
            }
            catch (Exception)
            {

            }
            // The count and version type are always passed to SetQtdLicenca, whether or not the
            // screen was locked.
            new System.Threading.Thread(() =>
                    {
                        System.Threading.Thread.CurrentThread.IsBackground = true;
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            wLicencas.SetQtdLicenca(Qtd, tipo_versao);
                        }));
                    }).Start();

        }

        /// <summary>
        /// Always returns false. DownloadFileAsync returns as soon as the download starts, so
        /// completion is reported only through the WebClient events. PodeFechar stays false while
        /// the download runs.
        /// </summary>
        private async Task<bool> BaixaAtualizacao(bool newURL = false)
        {
            try
            {
                BaixandoAtualizacao = true;
                await System.Threading.Tasks.Task.Run(() =>
                {
                    string nomeArquivo = "PrinoMex.zip";
                    string localPasta =  @"C:\PrinoMex\" + nomeArquivo;
                    // A dropbox address is treated as a direct file link and used without adding
                    // the version path.
                    if (SharedVariables.apps.UrlAtualizador.Contains("dropbox")) newURL = true;
                    try
                    {
                        if (File.Exists(localPasta + nomeArquivo))
                            File.Delete(localPasta + nomeArquivo);
                    }
                    catch (Exception)
                    {

                    }

                    using (var fileWriter = new WebClient())
                    {
                        PodeFechar = false;
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            GridProgressBar.Visibility = Visibility.Visible;
                        }));
                        fileWriter.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadAtualizacaoChanged);
                        // On success this handler does nothing, because DownloadAtualizacaoChanged
                        // handles the 100% case. On error or cancellation it allows closing again
                        // and hides the progress bar.
                        fileWriter.DownloadFileCompleted += (s, args) =>
                        {
                            if (args.Error == null && !args.Cancelled) return;
                            PodeFechar = true;
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                GridProgressBar.Visibility = Visibility.Hidden;
                            }));
                        };
                        //url
                        string ur = SharedVariables.apps.UrlAtualizador + VersaoNoServidor + @"/" + nomeArquivo;
                        if (newURL) ur = SharedVariables.apps.UrlAtualizador;
                        fileWriter.DownloadFileAsync(new Uri(ur), localPasta);
                    }
                });

            }
            catch (Exception)
            {
               PodeFechar = true;
            }
            

            return false;
        }
        /// <summary>
        /// Called from the WebClient's event. The bar value is set synchronously on its dispatcher,
        /// and at 100% login is hidden, the "update available" grid is shown and closing is allowed
        /// again.
        /// </summary>
        private void DownloadAtualizacaoChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.progressBarAtulizacao.Dispatcher.Invoke(() => this.progressBarAtulizacao.Value = e.ProgressPercentage, System.Windows.Threading.DispatcherPriority.Normal);


            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (e.ProgressPercentage == 100)
                {
                    GridLogin.Visibility = Visibility.Hidden;
                    GridTemAtualizacao.Visibility = Visibility.Visible;
                    GridProgressBar.Visibility = Visibility.Hidden;
                    PodeFechar = true;
                }
            }));



        }
        /// <summary>
        /// Always returns true. The MAC check is queued on the dispatcher: when no license exists
        /// for this machine, it hides login, shows the license grid only if the server is on, and
        /// disables the ribbon. A failing check tells the user the server seems off and closes the
        /// window.
        /// </summary>
        private async Task<bool> VerificaLicencasTelaLogin()
        {
            try
            {
                bool PodeVerLogin = true;
                new System.Threading.Thread(() =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(async () =>
                    {
                        try
                        {

                            bool existeLic = await sGerais.VerificaMAC(SharedVariables.apps.StrConn);
                            if (existeLic == false)
                            {
                                GridLogin.Visibility = Visibility.Hidden;
                                if (SharedVariables.apps.ServidorLigado) GridLicenca.Visibility = Visibility.Visible;

                                myRibbon.IsEnabled = false;
                                PodeVerLogin = false;
                            }
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("O Servidor parece estar desligado!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            Close();
                        }
                    }));
                }).Start();


                if (PodeVerLogin)
                {
                    // With at least one user registered, login is shown and pre-filled with the
                    // last user, unless the data form or the expired grid is visible. With none,
                    // id_user becomes -1, which AdjLicencas treats as having no logged-in user.
                    if (await sUser.MaxIdUser(SharedVariables.apps.StrConn) > 0)
                    {
                        if (!msgCadMeusDados.IsVisible && !GridExpirou.IsVisible)
                        {
                            GridLogin.Visibility = Visibility.Visible;
                            edtUser.Text = Properties.Settings.Default.ultimo_usuario;
                        }
                    }
                    else
                    {
                        SharedVariables.apps.id_user = -1;
                        GridLogin.Visibility = Visibility.Hidden;
                        VerificaSeTemBoleto();
                    }

                    // Stops the shared stopwatch, which is started elsewhere, and reads the
                    // elapsed startup time.
                    watch.Stop();
                    long TimeForRequest = watch.ElapsedMilliseconds;
                }

            }
            catch (Exception Ex)
            {
                Debug.WriteLine(Ex.Message.ToString());

            }
            return true;
        }
        /// <summary>
        /// Runs on the UI dispatcher for each local version row. It migrates the schema when
        /// newVersaoDataBase differs from the stored versao_banco, and records the running app
        /// version when it changed.
        /// </summary>
        private void AtualizaBancoDados()
        {
            new System.Threading.Thread(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(async () =>
                {

                        await sGerais.ListaVersao(SharedVariables.apps.StrConn);
                        if (sGerais.ListVersao != null)
                        {
                            foreach (ClassVersao c in sGerais.ListVersao)
                            {
                                
                                //Atualiza versão do Banco de Dados
                                if (newVersaoDataBase != c.versao_banco)
                                {
                                    tabelas.Alterar(SharedVariables.apps.StrConn, newVersaoDataBase, c.versao_banco);
                                }
                                if (!c.versao_app.Equals(SharedVariables.apps.appVersao))
                                {
                                    await Update.ExcSql(SharedVariables.apps.StrConn, "update aux_zallenix set versao_app ='" + SharedVariables.apps.appVersao.Replace("'", "''") + "'");
                                }
                                else
                                {
                                    if (c.tipo_versao.Equals("L"))
                                    {
                                        DateTime data_ultima_modificacao = c.data_ultima_modificacao.AddDays(5);
                                        if (data_ultima_modificacao <= DateTime.Now) GridNovidades.Visibility = Visibility.Hidden;
                                    }
                                    GridNovidades.Visibility = Visibility.Visible;
                                }

                                // This is the counter incremented in BuscaLicenca while offline.
                                // Above 150 the fraud grid is shown, and between 1 and 150 it is
                                // reset to 0 when the app is online.
                                if (c.verif_ssl_net > 150)
                                {
                                    if (GridLogin.IsVisible) GridLogin.Visibility = Visibility.Hidden;
                                    GridFraude.Visibility = Visibility.Visible;
                                }
                                else if (!SemInternet && (c.verif_ssl_net > 0 && c.verif_ssl_net <= 150))
                                {
                                    await Update.ExcSql(SharedVariables.apps.StrConn, "update aux_zallenix set verif_ssl_net = 0;");    
                                }

                                SharedVariables.apps.TipoVersao = c.tipo_versao;

                                
                                SharedVariables.apps.TipoVersao = c.tipo_versao;
                            
                                //Esconde tela na Consulta...
                                if (SharedVariables.apps.TipoVersao.Equals("L"))
                                {
                                
                                    HabilitaPDVModoLite();
                                    TabEngenharia.Visibility=Visibility.Hidden;
                                    TabPCP.Visibility = Visibility.Hidden;
                            }

                        }
                        }

                }));
            }).Start();

        }
        /// <summary>
        /// Reads every ConfigGerais row, ordered by NomeCliente, into appr.ListConfigSQLite and
        /// binds the list to myConexoes. A row that fails conversion is silently skipped. Must run
        /// before any code that uses StrConn.
        /// </summary>
        public void BuscaConfigSQLite()
        {
            appr.ListConfigSQLite = new ObservableCollection<ListConfigRegionais>();


            using (SqliteConnection conexao = new SqliteConnection("Data Source=" + SharedVariables.apps.SqliteConx))
            {

                conexao.Open();
                string sqlScript = "select * from ConfigGerais order by NomeCliente";
                using (SqliteCommand query = new SqliteCommand(sqlScript, conexao))
                {
                    using (SqliteDataReader reader = query.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            try
                            {
                                byte[] imgByte = null;
                                // A null or DBNull logo passes null bytes to DecodificarFoto.
                                if (reader["imgLogo"] != null && !Convert.IsDBNull(reader["imgLogo"]))
                                {
                                    imgByte = (byte[])reader["imgLogo"];
                                }
                                // Arguments are positional, so their order must match the
                                // ListConfigRegionais constructor. VersaoWeb is true for any value
                                // other than exactly "N".
                                appr.ListConfigSQLite.Add(new ListConfigRegionais(
                                (int)Convert.ToInt16((reader["id"]).ToString()),
                                (reader["NomeConexao"]).ToString(),
                                (reader["DatabaseName"]).ToString(),
                                (reader["IpServer"]).ToString(),
                                (reader["Porta"]).ToString(),
                                (reader["User_Id"]).ToString(),
                                (reader["senha"]).ToString(),
                                "",
                                "",
                                (reader["caminho_certificado"]).ToString(),
                                (reader["senha_certificado"]).ToString(),
                                (reader["info_certificado"]).ToString(),
                                (reader["mostrar_produto_inativo"]).ToString(),
                                (reader["habilit_pdv"]).ToString(),
                                (reader["NomeCliente"]).ToString(),
                                (reader["CNPJ"]).ToString(),
                                (reader["preferencial"]).ToString(),
                                    auxFoto.DecodificarFoto(imgByte),
                                    (reader["impressora_pdv"]).ToString(),
                                    (((reader["VersaoWeb"]).ToString()).Equals("N") ? false : true),
                                    reader["chaveSecreta"].ToString(),
                                    Aux.StringToInt(reader["tipo_bobina"].ToString())

                                    ));
                            }
                            catch (Exception)
                            {



                            }
                        }
                        myConexoes.ItemsSource = appr.ListConfigSQLite;
                    }
                }
                conexao.Close();
            }
            // The company-name field is editable only when more than one profile exists.
            if (appr.ListConfigSQLite.Count>1) txtRazaoSocial.IsEnabled = true;
            else txtRazaoSocial.IsEnabled = false;
            // Each profile marked "S" overwrites the saved settings, so with several the last one
            // read wins. With none, the previously saved settings remain and are used for StrConn.
            foreach (var conx in appr.ListConfigSQLite.Where(x => x.preferencial.Equals("S")))
            {
                Properties.Settings.Default.DatabaseName = conx.DatabaseName;
                Properties.Settings.Default.IpServer = conx.IpServer;
                Properties.Settings.Default.Porta = conx.Porta;
                Properties.Settings.Default.User_Id = conx.User_Id;
                Properties.Settings.Default.senha = conx.senha;
                Properties.Settings.Default.Save();
                SharedVariables.apps.DataBasePorta = conx.Porta;
                SharedVariables.apps.DataBaseName = conx.DatabaseName;
                //NFe
                SharedVariables.apps.CaminhoCertificado = conx.caminho_certificado;
                // The certificate password is stored encrypted and decrypted here through cp.
                SharedVariables.apps.SenhaCertificado = cp.Decrypt(conx.senha_certificado);
                SharedVariables.apps.info_certificado = conx.info_certificado;
                //FalconlinkWeb
                SharedVariables.apps.VersaoWeb = conx.VersaoWeb;
                //Falcon Trial
                SharedVariables.apps.chaveSecreta = conx.chaveSecreta;
                SharedVariables.apps.myCNPJ = conx.CNPJ;
                // The machine counts as the server when IpServer is "localhost", ignoring case and
                // surrounding spaces. Only the server keeps the backup and restore buttons.
                SharedVariables.apps.heServidor = conx.IpServer.ToLower().Trim().Equals("localhost") ? true : false;
                if (!SharedVariables.apps.heServidor)
                {
                    btnRestaurarBackUp.Visibility = Visibility.Hidden;
                    btnCriarBackUp.Visibility = Visibility.Hidden;
                }
                //PDV
                if (conx.habilit_pdv.Equals("N"))
                {
                    rbPDV.Visibility = Visibility.Hidden;
                    rbRelatCaixa.Visibility = Visibility.Hidden;
                    SharedVariables.apps.PDV_Habilitado = false;
                }
                else
                {
                    rbPDV.Visibility = Visibility.Visible;
                    rbRelatCaixa.Visibility = Visibility.Visible;
                    SharedVariables.apps.PDV_Habilitado = true;
                }
                if (!string.IsNullOrEmpty(conx.info_certificado))
                {
                    SharedVariables.apps.dias_validade_certificado = Aux.ValidadeCertificado(conx.info_certificado);
                    SharedVariables.apps.dias_validade_certificado = Aux.ValidadeCertificado(conx.info_certificado);
                    // Ten days or fewer turns the status bar orange. A positive count shows the
                    // days left, and 0 or less reports the certificate as expired.
                    if (SharedVariables.apps.dias_validade_certificado <= 10)
                    {
                        gdBarraStatus.Background = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#CA5100"));
                        if (SharedVariables.apps.dias_validade_certificado > 0)
                            txtAvisoCertificado.Text = "### SEU CERTIFICADO DIGITAL VENCE EM " + SharedVariables.apps.dias_validade_certificado + " DIA(S) ###";
                        else txtAvisoCertificado.Text = "### SEU CERTIFICADO DIGITAL ESTÁ VENCIDO ###";
                    }
                }
            }
            // StrConn is rebuilt from the saved settings, so it reflects the last preferential
            // profile applied above.
            SharedVariables.apps.StrConn = "Server=" + Properties.Settings.Default.IpServer + ";Port=" + Properties.Settings.Default.Porta + ";Database=" + Properties.Settings.Default.DatabaseName + "; User Id = " + Properties.Settings.Default.User_Id + ";Password=" + Properties.Settings.Default.senha;
            // The client-message timer starts only on the server machine, while the SSL Telegram
            // timer starts on every machine.
            if (SharedVariables.apps.heServidor)
            {
                TimerVerificacaoTelegram();
            }
            TimerVerificacaoTelegramSSL();

            rbOutSource.Visibility = Visibility.Hidden;
            // The outsourcing button is shown only for the two listed CNPJ values.
            if (SharedVariables.apps.myCNPJ.Equals("11.222.333/0001-44") || SharedVariables.apps.myCNPJ.Equals("55.666.777/0001-88"))
            {
                rbOutSource.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Loads the Telegram users, and after the loop ultimo_unix_time_cli holds the
        /// unix_time_cli of the last row returned. It then starts GetMsgCliente's request timer.
        /// </summary>
        private async void TimerVerificacaoTelegram()
        {
            SharedList.appl.ListUserGram = await AuxTelegram.UsuariosTelegram(SharedVariables.apps.StrConn);
            List<telegram_contole_id> lista = await AuxTelegram.UltimoIdTelegram(SharedVariables.apps.StrConn);

            foreach (var item in lista)
            {
                SharedVariables.apps.ultimo_unix_time_cli = item.unix_time_cli;
                SharedVariables.apps.ultimo_unix_time_cli = item.unix_time_cli;
            }
            GetMsgCliente.TimerRequest(0, 10);

        }
        /// <summary>
        /// Loads the Telegram users and the last unix_time, then polls vMessage.GetMessage every 10
        /// seconds through dispatcherApiTelegram.
        /// </summary>
        private async void TimerVerificacaoTelegramSSL()
        {
            SharedList.appl.ListUserGram = await AuxTelegram.UsuariosTelegram(SharedVariables.apps.StrConn);
            List<telegram_contole_id> lista = await AuxTelegram.UltimoIdTelegram(SharedVariables.apps.StrConn);

            foreach (telegram_contole_id item in lista)
            {
                SharedVariables.apps.ultimo_unix_time = item.unix_time;
                SharedVariables.apps.ultimo_unix_time = item.unix_time;
            }
            dispatcherApiTelegram = new DispatcherTimer();
            dispatcherApiTelegram.Tick += dispatcherTelegramSSL_Tick;
            dispatcherApiTelegram.Interval = new TimeSpan(0, 0, 10);
            dispatcherApiTelegram.Start();
        }
        private void dispatcherTelegramSSL_Tick(object sender, EventArgs e)
        {
            vMessage.GetMessage(0);

        }

    }
}
