/*
 * Applies the stored system configuration and the company's own record to the main window, loads
 * the licence billing slips, decides who sees them, and handles the actions on each slip row.
 * Settings move from the database lists into SharedVariables.apps, which later methods read.
 * OcultaTelaPorRamoAtividade sets TipoComercio before VerificaHabilitaWebSocket tests it, and
 * BuscaBoletos compares sUser.ListTodosUsuario, filled by VerificaSeTemBoleto, with apps.id_user.
 * After the database settings dialog is saved, txtConfigBanco_PreviewMouseLeftButtonUp runs the
 * version check, CarregaMeusDados, the screen setup and the licence count, then opens either the
 * login grid or the slip check. When no database can be read, CarregaMeusDados opens the
 * msgConfigBanco panel, whose link leads back into that handler.
 */
#pragma warning disable IDE1006 // Estilos de Nomenclatura

using BarcodeLib;
using EvreVik.Email;
using EvreVik.Sisteminha.Cadastros.Configuracoes.LayoutsReports;
using EvreVik.ViewModel;
using FastReport;
using Microsoft.Win32;
using Npgsql;
using SharedVariables;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Printing;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reads the system configuration rows and copies each one into shared settings and tab
        /// visibility; with several rows the last one wins, since each pass overwrites the same
        /// fields. rbCompProduto is hidden first and shown again only for activity "I" or a
        /// restaurant or pizzaria type. TabPet is shown for a pet shop, hidden for "Outros" and
        /// left as it was for any other type. Any exception is reported through email.EnviaErro and
        /// the console, and the tabs stay as they were at that point.
        /// </summary>
        private async void OcultaTelaPorRamoAtividade()
        {
            try
            {
                SharedList.appl.ListConfigSistema = await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);

                foreach (var item in SharedList.appl.ListConfigSistema)
                {
                    SharedVariables.apps.RamoAtividade = item.ramo_atividade;
                    SharedVariables.apps.CasasDecimal = item.casas_decimal;
                    SharedVariables.apps.EmailNFe = item.email_env_nfe;
                    SharedVariables.apps.EmailNFeSenha = item.email_nfe_senha;
                    rbCompProduto.Visibility = Visibility.Hidden;

                    if (item.tipo_comercio == (int)Enumeradores.ClassEnum.tipo_comercio.Pet_Shop)
                        TabPet.Visibility = Visibility.Visible; //Configura Tab PET!
                    if (item.ramo_atividade.Equals("I") || item.tipo_comercio == (int)Enumeradores.ClassEnum.tipo_comercio.Bares_Restaurante_Lanchonete || item.tipo_comercio == (int)Enumeradores.ClassEnum.tipo_comercio.Pizzaria)
                        rbCompProduto.Visibility = Visibility.Visible;
                    else if (item.tipo_comercio == (int)Enumeradores.ClassEnum.tipo_comercio.Outros)
                        TabPet.Visibility = Visibility.Hidden; //Configura Tab PET!

                    SharedVariables.apps.CaminhoFotoPet = item.caminho_foto_pet;
                    SharedVariables.apps.TipoComercio = item.tipo_comercio;
                }
                // Runs after the loop so that TipoComercio, which it tests, already holds the
                // value just read.
                VerificaHabilitaWebSocket();
                // RamoAtividade comes from the last configuration row; if the list was empty it
                // keeps whatever value it held before this call.
                if (SharedVariables.apps.RamoAtividade.Equals("C")) //comercio c = só produto ,
                {
                    TabEngenharia.Visibility = Visibility.Hidden;
                    TabPCP.Visibility = Visibility.Hidden;
                }
                else
                {
                    TabEngenharia.Visibility = Visibility.Visible;
                    TabPCP.Visibility = Visibility.Visible;
                }
              
            }
            catch (Exception ex)
            {
                email.EnviaErro("OcultaTelaPorRamoAtividade()",ex.ToString());
                Console.WriteLine(ex.ToString());
            }
            
        }

        /// <summary>
        /// Starts a local HTTP listener on port 2503 only when a network is available, this
        /// instance is the server (apps.heServidor) and the business type is restaurant or
        /// pizzaria. The listener runs on its own thread, so Listener1 does not hold the UI thread.
        /// Its prefix is built from the address that Aux.GetLocalIPAddress returns. Each call that
        /// passes the checks starts a new thread.
        /// </summary>
        private void VerificaHabilitaWebSocket()
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                if (SharedVariables.apps.heServidor && (SharedVariables.apps.TipoComercio == (int)Enumeradores.ClassEnum.tipo_comercio.Bares_Restaurante_Lanchonete || SharedVariables.apps.TipoComercio == (int)Enumeradores.ClassEnum.tipo_comercio.Pizzaria))//Restaurante
                {
                    Thread threadWebSocket = new Thread(() =>
                    {
                        string myIp = Aux.GetLocalIPAddress();
                        ListenerWebFalcon socket = new ListenerWebFalcon();
                        socket.Listener1(new string[] { "http://" + myIp + ":2503/" });
                    });
                    threadWebSocket.Start();
                }
            }

        }

        /// <summary>
        /// Loads every user first, so that BuscaBoletos can test sUser.ListTodosUsuario, then hands
        /// BuscaBoletos to the UI dispatcher from a background thread. The task BuscaBoletos
        /// returns is kept in a local and never awaited, so nothing here waits for the slips.
        /// </summary>
        private async void VerificaSeTemBoleto()
        {
            await sUser.ListaTodosUsuario(SharedVariables.apps.StrConn);

            Thread t = new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    var t1 = BuscaBoletos();
                }));
            });
            t.Start();
        }

        /// <summary>
        /// Fetches the slips through wLicencas.SelectBoleto, chooses which ones the grid shows, and
        /// sets the overdue warning or the block. The work runs as an async action posted to the UI
        /// dispatcher because it writes to controls directly. It always returns an empty string,
        /// and errors caught here are only written to the debug output.
        /// </summary>
        private async Task<string> BuscaBoletos()
        {
            try
            {
                await Task.Run(async () =>
                {
                    await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                    {
                        int dias = 0;
                        await wLicencas.SelectBoleto();

                        // If the user list is null, the sector checks below do not set the grid
                        // source, but the overdue check still runs.
                        if (sUser.ListTodosUsuario != null)
                        {

                            if (sUser.ListTodosUsuario.Count == 0)
                            {//SE NAO TIVER NENHUM USUÁRIO CADASTRADO EXIBE OS BOLETOS
                                myBoletos.ItemsSource = wLicencas.ListBoletos.Where(x => x.cadastrado.Equals("N"));
                            }
                            else//Se tiver mais 1, tem q verificar se o usuário EM USO é diretor, adm, supervisor, master etc...
                            {
                                // Sectors are checked in the order 7, 1, 4, 5. The first sector
                                // that has any user decides, and only a current user
                                // (apps.id_user) who belongs to it gets the unregistered slips.
                                // Example: with users only in sectors 1 and 4, sector 7 finds
                                // nobody, sector 1 sets achou, and a sector-4 user sees no slips.
                                // The break leaves only the inner loop once the current user is
                                // matched.
                                bool achou = false;
                                foreach (var item in sUser.ListTodosUsuario)
                                {
                                    if (item.id_setor == 7)
                                    {
                                        achou = true;
                                        if (item.id == SharedVariables.apps.id_user)
                                        {
                                            myBoletos.ItemsSource = wLicencas.ListBoletos.Where(x => x.cadastrado.Equals("N"));
                                            break;
                                        }
                                    }
                                }

                                if (!achou)
                                {
                                    foreach (var item in sUser.ListTodosUsuario)
                                    {
                                        if (item.id_setor == 1)
                                        {
                                            achou = true;
                                            if (item.id == SharedVariables.apps.id_user)
                                            {
                                                myBoletos.ItemsSource = wLicencas.ListBoletos.Where(x => x.cadastrado.Equals("N"));
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (!achou)
                                {
                                    foreach (var item in sUser.ListTodosUsuario)
                                    {
                                        if (item.id_setor == 4)
                                        {
                                            achou = true;
                                            if (item.id == SharedVariables.apps.id_user)
                                            {
                                                myBoletos.ItemsSource = wLicencas.ListBoletos.Where(x => x.cadastrado.Equals("N"));
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (!achou)
                                {
                                    foreach (var item in sUser.ListTodosUsuario)
                                    {
                                        if (item.id_setor == 5)
                                        {
                                            achou = true;
                                            if (item.id == SharedVariables.apps.id_user)
                                            {
                                                myBoletos.ItemsSource = wLicencas.ListBoletos.Where(x => x.cadastrado.Equals("N"));
                                            }
                                        }
                                    }
                                }
                                // No user belongs to any of the four sectors, so every user sees
                                // the unregistered slips.
                                if (!achou)
                                {
                                    myBoletos.ItemsSource = wLicencas.ListBoletos.Where(x => x.cadastrado.Equals("N"));
                                }
                            }


                        }

                        // Slips are visited from most to fewest days late. For a slip over 10 days
                        // late, the days left are 30 minus the delay: 18 days late gives "12
                        // DIAS". A delay of 30 or more gives zero or less, which blocks the
                        // system: it shows GridLicenca, sets the licence count through
                        // SetQtdLicenca("-1", "F") and stops the loop. In the warning case the
                        // loop goes on, so the text left on screen comes from the least late slip
                        // above 10 days.
                        foreach (var item in wLicencas.ListBoletos.OrderByDescending(x => x.dias_atraso))
                        {
                            if (item.dias_atraso > 10)
                            {
                                dias = 30 - item.dias_atraso;
                                if (dias <= 0)
                                {
                                    GridLicenca.Visibility = Visibility.Visible;
                                    wLicencas.SetQtdLicenca("-1", "F");
                                    txtAvisoBloqueio.Text = "SEU SISTEMA FOI BLOQUEADO POR FALTA DE PAGAMENTO";
                                    gdBarraStatus.Background = Brushes.Red;
                                    break;
                                }
                                else
                                {
                                    txtAvisoBloqueio.Text = "SEU SISTEMA SERA BLOQUEADO EM " + dias + " DIAS POR FALTA DE PAGAMENTO";
                                    gdBarraStatus.Background = Brushes.Red;
                                }
                            }
                        }
                        // Once the system is blocked, the grid shows every slip, including the
                        // registered ones filtered out above.
                        if (GridLicenca.IsVisible)
                            myBoletos.ItemsSource = wLicencas.ListBoletos;

                    }));
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message.ToString());
            }
            myBoletos.Items.Refresh();

            return "";
        }

        /// <summary>
        /// Takes the slip bound to the clicked row button and passes it to SalvarBoleto; a row
        /// whose DataContext is not a slip does nothing.
        /// </summary>
        private async void btnSalvarBoleto_Click(object sender, RoutedEventArgs e)
        {
            Button item = sender as Button;
            classWebServiceRestFull.classWebBuscaLicenca.myBoletos row = item.DataContext as classWebServiceRestFull.classWebBuscaLicenca.myBoletos;
            if (row == null)
                return;

            SalvarBoleto(row);

        }

        /// <summary>
        /// Does the same as the save button, for a click on the slip's title text.
        /// </summary>
        private void txtTituloCobr_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock item = sender as TextBlock;
            classWebServiceRestFull.classWebBuscaLicenca.myBoletos row = item.DataContext as classWebServiceRestFull.classWebBuscaLicenca.myBoletos;
            if (row == null)
                return;

            SalvarBoleto(row);

        }

        /// <summary>
        /// Asks for a target path first, starting on the desktop with the slip number in the file
        /// name. Only then does it download the PDF from SSL.BaixaBoletoPDF by id_boleto and write
        /// it to that path, replacing any existing file. Cancelling the dialog skips the download,
        /// and a failed download or write is shown in a message box.
        /// </summary>
        private async void SalvarBoleto(classWebServiceRestFull.classWebBuscaLicenca.myBoletos y)
        {
            string folder = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            try
            {
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.InitialDirectory = folder;
                saveFileDialog.FileName = "Boleto SSL - " + y.num_boleto + ".pdf";
                saveFileDialog.Filter = "Imagem file (*.pdf)|*.pdf";
                if (saveFileDialog.ShowDialog() == true)
                {
                    File.WriteAllBytes(saveFileDialog.FileName, await SSL.BaixaBoletoPDF(y.id_boleto));
                    MessageBox.Show("O Boleto foi salvo no local especificado!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
            }
        }

        /// <summary>
        /// Registers the clicked slip through SSL.CadastrarBoleto, using the matching entry in
        /// wLicencas.ListBoletos. The loop stops after its first match in every case, so at most
        /// one registration is sent even if several entries share the id. When the call returns
        /// false, nothing is shown and the slip stays in the list.
        /// </summary>
        private async void CadastrarBoleto_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock item = sender as TextBlock;
            classWebServiceRestFull.classWebBuscaLicenca.myBoletos y = item.DataContext as classWebServiceRestFull.classWebBuscaLicenca.myBoletos;
            if (y == null)
                return;

            foreach (classWebServiceRestFull.classWebBuscaLicenca.myBoletos x in wLicencas.ListBoletos.Where(x => x.id_boleto == y.id_boleto))
            {
                if (!await SSL.CadastrarBoleto(x.id_boleto, x.num_boleto, x.vencimento, x.valor))
                {
                    break;
                }
                MessageBox.Show("O Boleto foi cadastrado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                // On success the slip is removed from its list and the grid source is set to that
                // list again. The break right after keeps the Where query from advancing over the
                // list it was enumerating once that list has changed.
                wLicencas.ListBoletos.Remove(y);
                myBoletos.ItemsSource = wLicencas.ListBoletos;
                break;
            }
        }

        /// <summary>
        /// Removes the slip only from the in-memory list behind the grid; nothing here contacts
        /// SSL.
        /// </summary>
        private void btnDelBoleto_Click(object sender, RoutedEventArgs e)
        {
            Button item = sender as Button;
            classWebServiceRestFull.classWebBuscaLicenca.myBoletos y = item.DataContext as classWebServiceRestFull.classWebBuscaLicenca.myBoletos;
            if (y == null)
                return;

            wLicencas.ListBoletos.Remove(y);
            myBoletos.ItemsSource = wLicencas.ListBoletos;
        }

        /// <summary>
        /// Sends a payment receipt for the clicked slip. The chosen file is read whole, encoded as
        /// Base64 and sent to SSL.EnviaRecibo with the slip id and the file's extension, which
        /// includes the leading dot, such as ".pdf". Only a true reply shows a confirmation; a
        /// false one shows nothing.
        /// </summary>
        private async void btnEnvRecibo_Click(object sender, RoutedEventArgs e)
        {
            Button item = sender as Button;
            object row2 = item.DataContext;
            classWebServiceRestFull.classWebBuscaLicenca.myBoletos row = row2 as classWebServiceRestFull.classWebBuscaLicenca.myBoletos;
            if (row == null)
                return;

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Arquivos (*.pdf;*.BMP;*.JPG;*.PNG;)|*.pdf;*.BMP;*.JPG;*.PNG;|All files (*.*)|*.*";

            if (dlg.ShowDialog() == true)
            {
                string ext_rec = System.IO.Path.GetExtension(dlg.FileName);
                Byte[] myArray = File.ReadAllBytes(dlg.FileName);
                string base64String = Convert.ToBase64String(myArray);

                if (await SSL.EnviaRecibo(row.id_boleto.ToString(), base64String, ext_rec))
                {
                    MessageBox.Show("Seu recibo de pagamento foi enviado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Loads the company's own record (ListaClifor with "M") into shared settings, the title
        /// text and the local SQLite configuration. An empty answer or a thrown error leads to the
        /// msgConfigBanco panel, and the message depends on whether the server answered
        /// (apps.ServidorLigado). The method returns true on every path, so callers learn of a
        /// failure only through that panel and ServidorLigado.
        /// </summary>
        private async Task<bool> CarregaMeusDados()
        {
            try
            {
                // ListaClifor sets it once the server answers this read, so a read that failed
                // leaves it false.
                SharedVariables.apps.ServidorLigado = false;
                await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "SEM_BUSCA", "");

                if (s_clifor.ListClifor != null && s_clifor.ListClifor.Count > 0)
                {
                    // Each row overwrites the same shared fields, so with several rows the last
                    // row's values remain.
                    foreach (var item in s_clifor.ListClifor)
                    {
                        SharedVariables.apps.CRT = item.crt;
                        SharedVariables.apps.MeuEstado = item.uf;
                        SharedVariables.apps.UF_IBGE = item.uf_ibge;
                        SharedVariables.apps.UF_IBGE = item.uf_ibge;
                        SharedVariables.apps.MinhaCidade = item.cidade;
                        SharedVariables.apps.myCNPJ = item.cnpj_cpf;
                        SharedVariables.apps.myRazaoSocial = item.razaosocial;
                        SharedVariables.apps.myNomeFantasia = item.nomefantasia;
                        txtRazaoSocial.Text = item.razaosocial;
                        // Single quotes in the name and CNPJ are doubled so that they stay inside
                        // the SQL string literals; a name with one apostrophe is written with two.
                        // A null value is written as an empty string.
                        cr.Exec_SQLite("update ConfigGerais set NomeCliente ='" + (item.razaosocial ?? "").Replace("'", "''") + "', CNPJ ='" + (item.cnpj_cpf ?? "").Replace("'", "''") + "' where preferencial='S';");
                        try
                        {
                            // The logo is read and applied on the UI dispatcher from a separate
                            // thread, so this loop does not wait for it.
                            Thread t = new Thread(() =>
                            {
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                                {
                                    cr.updateLogo(await auxFoto.SelectLogo(SharedVariables.apps.StrConn));
                                }));
                            });
                            t.Start();
                        }
                        catch (Exception ex) { Console.WriteLine(ex.ToString()); }
                        // Each row that has no recorded LGPD consent opens the LGPD screen.
                        if (!item.lgpd_aceite) LGPD();
                    }
                    // An empty CNPJ after the loop also opens LGPD and hides the login grid.
                    if (string.IsNullOrEmpty(SharedVariables.apps.myCNPJ))
                    {
                        LGPD();
                        GridLogin.Visibility = Visibility.Hidden;
                    }
                    AtualizaIBPT();
                    if ("11.222.333/0001-81".Equals(SharedVariables.apps.myCNPJ)) rbOutSource.Visibility = Visibility.Visible;//só a empresa desenvolvedora enxerga o OutSource, nem visualiza as dependencias no META BASE, pois o ERP base rodado no servidor
                }
                else
                {

                    // With no company row, the shared identity fields are cleared; UF_IBGE and
                    // myCNPJ are not touched here and keep their earlier values.
                    SharedVariables.apps.CRT = 0;
                    SharedVariables.apps.MeuEstado = "";
                    SharedVariables.apps.MinhaCidade = "";
                    txtRazaoSocial.Text = "";
                    SharedVariables.apps.myRazaoSocial = "";
                    SharedVariables.apps.myNomeFantasia = "";
                    if (!SharedVariables.apps.VersaoWeb)
                    {
                        int n = s_clifor.ListClifor.Count;
                        if (SharedVariables.apps.ServidorLigado) //se for servidor nao tem como saber qual o client, entao só exibe modal OK
                        {
                            LGPD();
                        }
                        // The server did not answer: ListaClifor kept the error to itself and
                        // gave an empty list, so the catch below handles the failed read.
                        else throw new Exception("O servidor do banco de dados não respondeu.");
                    }
                    else//versão Online, sem precisar de autenticação Windows
                    {
                        LGPD();
                    }

                }
            }
            catch (Exception)
            {
                // The server did not answer. The text, the panel and the connection search are
                // posted to the dispatcher at Send, its highest priority, and awaited.
                if (!SharedVariables.apps.ServidorLigado) // Cliente funcionando no end - USER E PASS APLICACAO DESTE USUARIO E BD INSTALADO
                {
                    // txtBtnOK's Tag is "OK" from the start (MainWindow.xaml), so the panel's link
                    // opens the database settings here too.
                    await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                    {
                        txtInfo.Text = "O Banco de dados do Orion ainda não está ativo e/ou o Servidor pode estar desligado. Se o servidor já está ligado aguarde alguns minutos para que o serviço seja estabelecido. Caso contrário verifique se o servidor está Ligado!";
                        msgConfigBanco.Visibility = Visibility.Visible;
                        BuscaConnServidor();
                    }));
                }
                else
                {
                    // The server answered but loading still failed, so the database settings are
                    // treated as outdated. The Postgres icon is shown and the ribbon stays
                    // disabled until a saved settings dialog in
                    // txtConfigBanco_PreviewMouseLeftButtonUp enables it again.
                    string TextoStore = "Suas configurações do banco de dados parece estar desatualizadas. Atualize e tente novamente!";

                    txtInfo.Text = TextoStore;
                    imgInfo.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/postgres_icon.png", UriKind.RelativeOrAbsolute));
                    txtBtnOK.Tag = "OK";
                    msgConfigBanco.Visibility = Visibility.Visible;
                    BuscaConnServidor();
                    myRibbon.IsEnabled = false;


                }
            }
            return true;
        }

        /// <summary>
        /// Opens the database settings dialog from the msgConfigBanco panel. After a save, it
        /// checks the database version and reloads company data, screen setup, licences and login
        /// state against the new connection. A null version list or any exception shows the
        /// Postgres tutorial instead.
        /// </summary>
        private async void txtConfigBanco_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // If Tag is null, Equals throws. The Tag is "OK" from the start (MainWindow.xaml) and
            // CarregaMeusDados sets it again.
            if (txtBtnOK.Tag.Equals("OK"))
            {
                msgConfigBanco.Visibility = Visibility.Hidden;
                ConfiguraçoesBanco ConfigBanco = new ConfiguraçoesBanco();
                ConfigBanco.Owner = this.Owner;

                if (ConfigBanco.ShowDialog() == true) 
                {
                    try
                    {
                        await sGerais.ListaVersao(SharedVariables.apps.StrConn);
                        if (sGerais.ListVersao != null)
                        {
                            foreach (ClassVersao item in sGerais.ListVersao)
                            {
                                // When the version the program expects (newVersaoDataBase) differs
                                // from the stored versao_banco, tabelas.Alterar updates the tables
                                // from one to the other.
                                if (newVersaoDataBase != item.versao_banco)
                                {
                                    tabelas.Alterar(SharedVariables.apps.StrConn, newVersaoDataBase, item.versao_banco);//Verifica a tabela atual e o comando q deve ser usado para atualizar
                                }
                                SharedVariables.apps.TipoVersao = item.tipo_versao;
                                HabilitaPDVModoLite();
                            }
                            msgConfigBanco.Visibility = Visibility.Hidden;
                            myRibbon.IsEnabled = true;
                            // CarregaMeusDados is awaited, but OcultaTelaPorRamoAtividade is async
                            // void, so the licence lookup below starts while the configuration is
                            // still loading.
                            await CarregaMeusDados();
                            OcultaTelaPorRamoAtividade();
                            // The start's licence check, which had no database to read before this
                            // save: its screens cover the window whatever follows.
                            int Licencas = await BuscaLicenca();
                            // The licence count that was found is saved back through
                            // sGerais.AtualizaNumeroLicencas.
                            await sGerais.AtualizaNumeroLicencas(Licencas);
                            // With a user on record, the login grid opens with the last user name
                            // from the settings. Otherwise login is skipped, id_user becomes -1
                            // and the slip check runs at once.
                            if (await sUser.MaxIdUser(SharedVariables.apps.StrConn) > 0)
                            {
                                GridLogin.Visibility = Visibility.Visible;
                                edtUser.Text = Properties.Settings.Default.ultimo_usuario;
                            }
                            else
                            {
                                SharedVariables.apps.id_user = -1;
                                GridLogin.Visibility = Visibility.Hidden;
                                VerificaSeTemBoleto();
                            }
                        }
                        else//NÃO HÁ VÁRIAVEIS GLOBAIS
                        {
                             SharedVariables.apps.MostrarTutoPostgres = true;
                             tutoPostgres.Visibility = Visibility.Visible;
                        }
                    }
                    catch (Exception)
                    {                      
                        {
                            // A failure anywhere in the reload, including the version update, ends
                            // here and shows the same Postgres tutorial as a missing version list
                            // does.
                            SharedVariables.apps.MostrarTutoPostgres = true;
                            tutoPostgres.Visibility = Visibility.Visible;
                        }
                    }
                }
            }

        }



        /// <summary>
        /// Walks the visual tree below rootObject depth first and lazily yields every descendant of
        /// type T, each one before its own children. The root itself is never returned, and a null
        /// root yields nothing. Example: for a Grid holding a StackPanel that holds a TextBox, T =
        /// TextBox gives that one TextBox after the StackPanel is visited. Only the visual tree is
        /// searched, so content whose template has not been applied yet is not found.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject rootObject) where T : DependencyObject
        {
            if (rootObject != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(rootObject); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(rootObject, i);
                    if (child != null && child is T)
                        yield return (T)child;
                    // Recursing into every child, whether it matches or not, also reaches elements
                    // of type T nested inside other elements of type T.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                        yield return childOfChild;
                }
            }
        }
    }
}
