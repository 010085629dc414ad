/*
 * Handles the main window's ribbon and login-panel events. Most ribbon handlers pass a fixed key
 * to NovaAba, while others open modal dialogs and, when they return true, refresh shared state.
 * btnOK_Click has two modes. With gridConfirmacao showing it changes the password. Otherwise it
 * logs in: it checks the typed name and hashed password through sUser.ListaUsuarioSenha, copies
 * the user's id, name and email into SharedVariables.apps, and loads screen permissions into
 * SharedList.appl.uPermissaoTelas before setTelasPermicao reads them. Logoff and database
 * reconfiguration both end in FechaTodasAbas, which clears the credential fields, empties Tab and
 * shows the wallpaper grid again.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Npgsql;
using Selects;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para MainWindow.xam
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// From here to btnGraficMetodosPagamento_Click, each handler only forwards a fixed key
        /// string and the clicked control to NovaAba. The key is the only thing that tells these
        /// handlers apart, so a typo in it opens a different tab or none.
        /// </summary>
        private void rbProdutoDoCliente_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("ProdutoDoCliente", sender);
        }

        private void rbRelatCaixa_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("FechamentosDeCaixa", sender);

        }

        private void rbEmailMarketing_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("Promocoes", sender);

        }

        private void rbCadPet_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("CadastroGeralPet", sender);
        }

        private void rbPetNotificacao_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("PetEnvioNotificacao", sender);
        }

        private void rbRlProdMaisVendido_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("graficProdMaisVendido", sender);
        }

        private void rbGrupoParticipFat_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("graficGrupoParticipFaturamento", sender);

        }

        private void rbProdVendidos_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("ProdutosVendidos", sender);
        }

        private void TicketMedio_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("TicketMedio", sender);
        }

        private void rbEstoqueTerceiros_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("EstoqueTerceiros", sender);
        }

        /// <summary>
        /// Wired to PreviewMouseLeftButtonUp rather than Click, so it runs when the left button is
        /// released over the element, in the tunnelling phase before the element's own handlers.
        /// </summary>
        private void glRastreamento_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            NovaAba("ProdutoRastreabilidade", sender);
        }

        private void rbFatDiario_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("gFaturamentoDiario", sender);
        }

        private void rbOutSource_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("Outsourcing", sender);
        }

        private void rbHistoricoCompra_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("ProdutoHistoricoCliente", sender);
        }

        private void btnGraficMetodosPagamento_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("GraficMetodosPagamento", sender);
        }
    
        /// <summary>
        /// Each dialog in this file gets this window's own Owner as its Owner, not the window
        /// itself. Here the shared id_produto is reset only when the dialog returns true; on cancel
        /// it is left untouched.
        /// </summary>
        private void rbSucataDescarte_Click(object sender, RoutedEventArgs e)
        {
            SucataDescarte sucataDescarte = new SucataDescarte()
            {
                Owner = Owner
            };

            if (sucataDescarte.ShowDialog() == true)
            {
                SharedVariables.apps.id_produto = 0;
            }
        }

        private void rbMeuCad_Click(object sender, RoutedEventArgs e)
        {
            AbreMeuCadastro();
        }

        /// <summary>
        /// Being async void, this returns to the click handler at the first await, so the click
        /// handler does not wait for the reload or the possible restart.
        /// </summary>
        private async void AbreMeuCadastro()
        {
            cad_clifor MeuCadastro = new cad_clifor()
            {
                Owner = Owner
            };

            // The "M" tag matches the filter that ListaClifor uses after the dialog closes, so the
            // edit and the reload deal with the same record set.
            MeuCadastro._myTag("M");
            MeuCadastro.HabilitaEdicao();
            MeuCadastro.Width = 570;
            MeuCadastro.myCadCifor.Title = "Meu Cadastro";
            MeuCadastro.ResizeMode = ResizeMode.NoResize;
            MeuCadastro.Habilit = true;
            if (MeuCadastro.ShowDialog() == true)
            {
                // The reload runs only after the dialog returns true. Its results are read from
                // the static s_clifor.ListClifor rather than from a return value.
                await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "SEM_BUSCA", "");
                // Each returned row overwrites the shared CRT, state, city and CNPJ values. With
                // several rows the last one wins, and with no rows the previous values stay.
                foreach (ViewModel.classListClifor item in s_clifor.ListClifor)
                {
                    SharedVariables.apps.CRT = item.crt;
                    SharedVariables.apps.MeuEstado = item.uf;
                    SharedVariables.apps.MinhaCidade = item.cidade;
                    SharedVariables.apps.myCNPJ = item.cnpj_cpf;
                    SharedVariables.apps.CRT = item.crt;
                    SharedVariables.apps.MeuEstado = item.uf;
                    SharedVariables.apps.MinhaCidade = item.cidade;
                    SharedVariables.apps.myCNPJ = item.cnpj_cpf;
                }

                // Only while the license grid is visible does saving the own record also write the
                // CNPJ into the local configuration and restart the application.
                if (GridLicenca.IsVisible)
                {
                    AtivaMeuCNPJ();
                }
            }
        }

        /// <summary>
        /// Activation step: writes apps.myCNPJ and its chaveSecreta (the MD5 of the CNPJ) into the
        /// preferred connection and restarts, so that BuscaLicenca compares them with the maker's
        /// record. Used by Meu Cadastro under GridLicenca and by btnMyCNPJ under GridAtivacao.
        /// </summary>
        private void AtivaMeuCNPJ()
        {
            // The CNPJ is trimmed before hashing, so surrounding spaces never change the key, and
            // the hash text is upper-cased before it is stored.
            string MD5 = sUser.MD5(SharedVariables.apps.myCNPJ.Trim()).ToUpper();
            // Single quotes in the CNPJ are doubled to keep the SQL literal intact, while the hash
            // is inserted as it is. Only rows with preferencial='S' are changed.
            cr.Exec_SQLite("update ConfigGerais " +
                           "set CNPJ ='" + SharedVariables.apps.myCNPJ.Trim().Replace("'", "''") + "', " +
                           "chaveSecreta ='" + MD5.Trim() + "' where preferencial='S';");

            // The message comes before the restart so the user knows why the window is about to
            // close.
            MessageBox.Show("O Falcon Será Reiniciado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            System.Windows.Forms.Application.Restart();
        }

        private void rbCadProduto_Click(object sender, RoutedEventArgs e)
        {
            AbreTelaCadProduto(sender);
        }

        /// <summary>
        /// A product needs at least one product group. When JaTemGrupo returns 0 or less, the user
        /// is sent to the GrupoProduto tab and the product dialog is not opened.
        /// </summary>
        private async void AbreTelaCadProduto(object sender)
        {
            int valor = await gp.JaTemGrupo(SharedVariables.apps.StrConn);
            if (valor <= 0)
            {
                MessageBox.Show("Antes de criar um produto, você precisa criar um grupo para esse produto. Crie um novo grupo na próxima tela!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                NovaAba("GrupoProduto", sender);
                return;
            }

            cad_produto Cad_Produto = new cad_produto()
            {
                Owner = Owner
            };

            // id_produto is zeroed before NovoCadastro and again after OK, so no earlier product
            // id is present while the new-product dialog starts or after it closes.
            SharedVariables.apps.id_produto = 0;
            Cad_Produto.NovoCadastro();
            if (Cad_Produto.ShowDialog() == true)
            {
                SharedVariables.apps.id_produto = 0;
            }
        }

        /// <summary>
        /// The dialog result has no effect here, since the true branch is empty.
        /// </summary>
        private void btnCertificado_Click(object sender, RoutedEventArgs e)
        {
            CertificadoDigital certif = new CertificadoDigital()
            {
                Owner = Owner
            };

            if (certif.ShowDialog() == true)
            {
            }
        }

        /// <summary>
        /// Puts the window back in its logged-out look. It clears every credential box, sets each
        /// tracked window count to zero, removes all tabs and shows the wallpaper instead of the
        /// tab control.
        /// </summary>
        private void FechaTodasAbas()
        {
            edtUser.Text = "";
            edSenhaAtual.Password = "";
            edNovaSenha.Password = "";
            edConfSenha.Password = "";

            // Setting each Quantidade to 0 keeps the open-window counters in line with the
            // now-empty tab control.
            foreach (ListJanelasAbertas item in myJanelas)
            {
                item.Quantidade = 0;
            }

            // Tabs are removed from the end so the lower indices stay valid. With 3 tabs the loop
            // removes index 2, then 1, then 0. i is decremented even when RemoveAt throws, so the
            // loop always ends after Count passes.
            int i = Tab.Items.Count;
            while (i > 0)
            {
                try
                {
                    Tab.Items.RemoveAt(i - 1);
                }
                catch (Exception)
                {
                    // ignora essa exceção
                }

                i--;
            }

            Tab.Visibility = Visibility.Hidden;
            GridWallPaper.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs only after the database settings dialog is confirmed. The awaited steps run in
        /// order, so the license check follows the reload of the company's data. BuscaConfigSQLite
        /// is called both before the reloads and again just before VerificaHabilitaWebSocket.
        /// </summary>
        private async void RibbonApplicationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ConfiguraçoesBanco ConfigBanco = new ConfiguraçoesBanco()
            {
                Owner = Owner
            };

            if (ConfigBanco.ShowDialog() == true)
            {
                BuscaConfigSQLite();
                await CarregaMeusDados();
                OcultaTelaPorRamoAtividade();


                await VerificaLicencasTelaLogin();
                // Closing every tab here stops screens opened under the previous settings from
                // staying open after the reconfiguration.
                FechaTodasAbas();
                BuscaConfigSQLite();
                VerificaHabilitaWebSocket();
            }
        }

        /// <summary>
        /// The unit and unit-conversion dialogs are opened modally and their result is not acted on
        /// here.
        /// </summary>
        private void rbUnidade_Click(object sender, RoutedEventArgs e)
        {
            cad_unidade form = new cad_unidade()
            {
                Owner = Owner
            };

            if (form.ShowDialog() == true)
            {

            }
        }

        private void rbConvUnidade_Click(object sender, RoutedEventArgs e)
        {
            conv_unidade form = new conv_unidade()
            {
                Owner = Owner
            };

            if (form.ShowDialog() == true)
            {

            }
        }

        /// <summary>
        /// The user maintenance dialog is modal; its result leads to no action here.
        /// </summary>
        private void btnCadUser_Click(object sender, RoutedEventArgs e)
        {
            Usuarios Users = new Usuarios
            {
                Owner = Owner
            };

            if (Users.ShowDialog() == true)
            {
                // ok
            }
        }
       

        /// <summary>
        /// Serves both the login and the change-password panel; which path runs depends only on
        /// whether gridConfirmacao is visible.
        /// </summary>
        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Change-password mode. It always returns at the end, so this path never logs the user
            // in.
            if (gridConfirmacao.IsVisible)
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    // The current credentials are checked first, by matching the sUser.MD5 value
                    // of the trimmed password with the trimmed name. A null or empty result
                    // rejects the change before the connection is opened.
                    await sUser.ListaUsuarioSenha(SharedVariables.apps.StrConn, sUser.MD5(edSenhaAtual.Password.Trim()), edtUser.Text.Trim());
                    if (sUser.ListUsuarioSenha == null || sUser.ListUsuarioSenha.Count == 0)
                    {
                        MessageBox.Show("O Nome de Usuário e/ou a Senha informada não confere!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // Both new-password boxes are compared after trimming, so "abc " and "abc"
                    // count as equal. The trimmed value is the one that gets stored.
                    if (!edNovaSenha.Password.Trim().Equals(edConfSenha.Password.Trim()))
                    {
                        MessageBox.Show("As senhas informadas não são iguais!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // The connection is opened only after both checks pass and is disposed by the
                    // using block on every exit.
                    Conex1.Open();
                    // The WHERE clause repeats the current-password hash and the name, so only a
                    // row that still matches is updated. senha gets the sUser.MD5 value and
                    // senha_cripto gets the cp.Encrypt result.
                    string UPDATE = "update usuarios set senha = @senha_nova, senha_cripto = @senha_cripto WHERE senha = @senha_atual and nome = @nome";
                    using (var pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("senha_nova", sUser.MD5(edNovaSenha.Password.Trim()));
                        pgCom.Parameters.AddWithValue("senha_cripto", cp.Encrypt(edNovaSenha.Password.Trim()));
                        pgCom.Parameters.AddWithValue("senha_atual", sUser.MD5(edSenhaAtual.Password.Trim()));
                        pgCom.Parameters.AddWithValue("nome", edtUser.Text.Trim());
                        // The success message and the panel reset run only when ExecuteNonQuery
                        // does not throw. On an exception the panel stays open with the boxes
                        // still filled and nothing is shown.
                        try
                        {
                            pgCom.ExecuteNonQuery();
                            MessageBox.Show("Sua Senha Foi Alterada!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                            edSenhaAtual.Password = "";
                            edNovaSenha.Password = "";
                            edConfSenha.Password = "";

                            txtTrocSenha.Visibility = Visibility.Visible;
                            gridConfirmacao.Visibility = Visibility.Hidden;
                            
                        }
                        catch (Exception)
                        {
                            // ignora essa exceção
                        }

                    }
                }
                return;
            }
            
            // Login mode. It accepts exactly one matching row. A null list or any other count
            // shows the same mismatch message and selects the password box for retyping.
            await sUser.ListaUsuarioSenha(SharedVariables.apps.StrConn, sUser.MD5(edSenhaAtual.Password.Trim()), edtUser.Text.Trim());
            if (sUser.ListUsuarioSenha != null)
            {
                if (sUser.ListUsuarioSenha.Count == 1)
                {
                    // The name is lower-cased and then title-cased with pt-BR rules for the window
                    // title, so "ADMIN USER" becomes "Admin User".
                    string Nome = CultureInfo.GetCultureInfo("pt-BR").TextInfo.ToTitleCase(edtUser.Text.Trim().ToLower());
                    Title = "PrinoMex Versão - " + VersaoAtual + " - "+Nome;

                    // With Count already checked to be 1, this loop body runs once.
                    foreach (global::ViewModel.classUsuarioSenha item in sUser.ListUsuarioSenha)
                    {
                        SharedVariables.apps.id_user = item.id;
                        SharedVariables.apps.NomeUser = item.nome;
                        SharedVariables.apps.EmailUser = item.email;
                        SharedVariables.apps.id_user = item.id;
                        SharedVariables.apps.NomeUser = item.nome;
                        SharedVariables.apps.EmailUser = item.email;
                        CarregaPapelParede(item.id);

                        // The permissions must be loaded here, before setTelasPermicao further
                        // down, because that method reads only SharedList.appl.uPermissaoTelas.
                        SharedList.appl.uPermissaoTelas = await sPermissao.ListaPermissaoTelas(SharedVariables.apps.StrConn, SharedVariables.apps.id_user);

                        // On every successful login, senha_cripto is rewritten with the cp.Encrypt
                        // result of the password just typed.
                        string UPDATE = "update usuarios set senha_cripto='" + cp.Encrypt(edSenhaAtual.Password.Trim()) + "' WHERE id ='" + item.id.ToString() + "';";
                        await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE);

                        // Users in sector 7 start on ribbon tab 2 and sector 5 on tab 1. Any other
                        // sector keeps the current ribbon selection.
                        if (item.id_setor == 7)
                        {
                            myRibbon.SelectedIndex = 2;
                        }
                        else if (item.id_setor == 5)
                        {
                            myRibbon.SelectedIndex = 1;
                        }

                        // These startup checks run after the shared user id and permissions are
                        // set; the ones after it aren't awaited here.
                        BuscaConfigSQLite();
                        AtualizaBancoDados();
                        setTelasPermicao();
                        VerificaSeTemBoleto();
                        VerificaVencidos();
                        VerificaAnivarsariantes();
                    }
                    edConfSenha.Password = "";
                    edNovaSenha.Password = "";
                    edSenhaAtual.Password = "";

                    // The password boxes are cleared before the login panel is hidden, so no typed
                    // password stays in the hidden controls.
                    GridLogin.Visibility = Visibility.Hidden;

                    // The administrative account name tested here is never remembered.
                    // txtTrocSenha_MouseUp and RibbonMenuItem_Click prefill edtUser from
                    // ultimo_usuario, so they never offer that account.
                    if (SharedVariables.apps.NomeUser.Equals("SSL ADMIN"))
                        Properties.Settings.Default.ultimo_usuario = "";
                    else
                        Properties.Settings.Default.ultimo_usuario = SharedVariables.apps.NomeUser;

                    // Save writes the setting to the user's settings file, so the remembered name
                    // survives a restart.
                    Properties.Settings.Default.Save();
                    LogErro.EnviarLog();
                }
                else
                {
                    MessageBox.Show("O Nome de Usuário e/ou a Senha informada não confere!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edSenhaAtual.Focus();
                    edSenhaAtual.SelectAll();
                }
            }
            else
            {
                MessageBox.Show("O Nome de Usuário e/ou a Senha informada não confere!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edSenhaAtual.Focus();
                edSenhaAtual.SelectAll();
            }
        }

        /// <summary>
        /// The new thread only queues work back onto the UI dispatcher, so the query and the
        /// ItemsSource assignment run on the UI thread between awaits. Any exception is swallowed,
        /// and myAniver keeps its previous items.
        /// </summary>
        private async void VerificaAnivarsariantes()
        {
            new Thread(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(
                   System.Windows.Threading.DispatcherPriority.Normal,
                   new Action(async () =>
                   {
                       try
                       {

                           myAniver.ItemsSource = await sAniver.BuscaAniversariantes(SharedVariables.apps.StrConn);
                       }
                       catch (Exception)
                       {
                       }
                   }));
            }).Start();

        }

        /// <summary>
        /// The row comes from the clicked button's DataContext, meaning the birthday entry the
        /// button was created for. It is removed only from sAniver.ListaAniversariantes, and this
        /// handler makes no database call.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            Button bt = (Button)sender;
            ViewModel.ClassAniversariantes linha = (ViewModel.ClassAniversariantes)bt.DataContext;

            sAniver.ListaAniversariantes.Remove(linha);
        }

        /// <summary>
        /// Opens a chat for the clicked birthday entry, using the phone number as the destination.
        /// </summary>
        private void edtFone_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock bt = (TextBlock)sender;
            ViewModel.ClassAniversariantes linha = (ViewModel.ClassAniversariantes)bt.DataContext;

            // Brackets, dashes, spaces and dots are stripped, so "(12) 3456.7" becomes "1234567".
            // The digits are then placed after a fixed "550" prefix in the chat link.
            string telefone = linha.fone.Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", "").Replace(".", "").Trim();
            if (string.IsNullOrEmpty(telefone))
                return;

            // Process.Start hands the link to the system's default handler. A failure to launch is
            // written only to the debug output.
            try
            {
                Process.Start("https://api.whatsapp.com/send?phone=550" + telefone + "&text=Feliz Aniversário!");
            }
            catch (Exception ee)
            {
                Debug.WriteLine(ee.Message.ToString());
            }
        }

        /// <summary>
        /// Looks the user up by the typed name and, if a stored password and an email address
        /// exist, sends that password in an email.
        /// </summary>
        private async void txtEsqueceuSenha_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ObservableCollection<Selects.ClassEmailUser> ListEmailUser = await sUser.BuscaSenhaDoUsuarioPorEmail(SharedVariables.apps.StrConn, edtUser.Text.Trim());
            // A null or empty lookup ends with an informational message and nothing is sent.
            if (ListEmailUser == null || ListEmailUser.Count == 0)
            {
                MessageBox.Show("Seu usuário não tem um email cadastrado para poder fazer a recuperação da senha!\r\n\r\n" +
                    "Entre em contato com nosso suporte pelo WhatsApp (00) 0000-0000",
                    "Recuperação de Senha", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Only the first returned row is ever used, because every branch of the loop body ends
            // in break.
            foreach (Selects.ClassEmailUser item in ListEmailUser)
            {
                if (string.IsNullOrEmpty(item.senha))
                {
                    MessageBox.Show("Não foi possível recuperar sua senha!\r\n\r\n" +
                        "Entre em contato com nosso suporte pelo WhatsApp (00) 0000-0000",
                        "SSL - Recuperação de Senha", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                }

                if (string.IsNullOrEmpty(item.email))
                {
                    MessageBox.Show("Não foi possível recuperar sua senha. Usuário sem email cadastrado!\r\n\r\n" +
                        "Entre em contato com nosso suporte pelo WhatsApp (00) 0000-0000",
                        "SSL - Recuperação de Senha", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                }

                string pass = item.senha;
                string msg = "\r\nFalcon ERP Senha Cadastrada para " + edtUser.Text + ": " + pass + "\r\n";

                // paramentrosMail must run before EnviarEmail, since EnviarEmail takes no
                // arguments and sends whatever was set up last.
                email.paramentrosMail("Senha PrinoMex", item.email, "", "Recuperação de Senha PrinoMex", msg);
                email.EnviarEmail();
                MessageBox.Show("Acesse o e-mail " + item.email + " para verificar sua senha",
                    "SSL - Recuperação de Senha", MessageBoxButton.OK, MessageBoxImage.Information);
                break;
            }
        }

        /// <summary>
        /// Shows or hides ribbon controls from the loaded permission rows. Each recognised cod_tela
        /// sets its controls' visibility and unknown codes are ignored. Controls whose code has no
        /// row keep their current visibility, and when a code repeats the last row wins. Hidden,
        /// unlike Collapsed, keeps the control's layout space.
        /// </summary>
        private void setTelasPermicao()
        {
            try
            {
                // Both Telegram flags start true, so if neither code appears, or the list is null,
                // btnConfigTelegram ends up visible.
                bool permission_project_access = true;
                bool permission_erp_worker_access = true;

                if (SharedList.appl.uPermissaoTelas != null)
                {
                    foreach (PermissaoTelas item in SharedList.appl.uPermissaoTelas)
                    {
                        if (item.cod_tela.Equals("FNC"))
                        {
                            if (!item.permissao)
                                TabFinanceiro.Visibility = Visibility.Hidden;
                            else
                                TabFinanceiro.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("FNC_REC"))
                        {
                            if (!item.permissao)
                                VendasReceber.Visibility = Visibility.Hidden;
                            else
                                VendasReceber.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("FNC_PAG"))
                        {
                            if (!item.permissao)
                                ContasPagar.Visibility = Visibility.Hidden;
                            else
                                ContasPagar.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("FNC_VSU_FLUXO_CX"))
                        {
                            if (!item.permissao)
                                FluxoCaixa.Visibility = Visibility.Hidden;
                            else
                                FluxoCaixa.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("FNC_VSU_CONT_CTB"))
                        {
                            if (!item.permissao)
                                btnGrafContaContabil.Visibility = Visibility.Hidden;
                            else
                                btnGrafContaContabil.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("FNC_VSU_DESP_REC"))
                        {
                            if (!item.permissao)
                                btnDesp_X_Receita.Visibility = Visibility.Hidden;
                            else
                                btnDesp_X_Receita.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("FNC_DADOS_CONTAS"))
                        {
                            if (!item.permissao)
                                rbDadosBancarios.Visibility = Visibility.Hidden;
                            else
                                rbDadosBancarios.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("PRM_USER"))
                        {
                            if (!item.permissao)
                            {
                                gpUser.Visibility = Visibility.Hidden;
                                btnDefSenha.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                gpUser.Visibility = Visibility.Visible;
                                btnDefSenha.Visibility = Visibility.Visible;
                            }
                        }

                        if (item.cod_tela.Equals("NFE"))
                        {
                            if (!item.permissao)
                            {
                                rbCadNFe.Visibility = Visibility.Hidden;
                                rbCadNFe1.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                rbCadNFe.Visibility = Visibility.Visible;
                                rbCadNFe1.Visibility = Visibility.Visible;
                            }
                        }

                        if (item.cod_tela.Equals("NFSE"))
                        {
                            if (!item.permissao)
                            {
                                rbCadNFSe.Visibility = Visibility.Hidden;
                                rbCadNFSe1.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                rbCadNFSe.Visibility = Visibility.Visible;
                                rbCadNFSe1.Visibility = Visibility.Visible;
                            }
                        }

                        // This code can only hide rbProdutoDoCliente, while CMC_PRECO_VED below
                        // can hide or show it. Row order decides the result: PDT_VSU_PDTCLIFOR
                        // false followed by CMC_PRECO_VED true leaves the button visible.
                        if (item.cod_tela.Equals("PDT_VSU_PDTCLIFOR"))
                        {
                            if (!item.permissao)
                                rbProdutoDoCliente.Visibility = Visibility.Hidden;
                        }

                        if (item.cod_tela.Equals("ABA_COMERCIAL"))
                        {
                            if (!item.permissao)
                                TabComercial.Visibility = Visibility.Hidden;
                            else
                                TabComercial.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("CMC_RELT"))
                        {
                            if (!item.permissao)
                                rbRelatorios.Visibility = Visibility.Hidden;
                            else
                                rbRelatorios.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("CMC_PROD_MVEND"))
                        {
                            if (!item.permissao)
                                rbRlProdMaisVendido.Visibility = Visibility.Hidden;
                            else
                                rbRlProdMaisVendido.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("CMC_GP_PRD_FAT"))
                        {
                            if (!item.permissao)
                                rbGrupoParticipFat.Visibility = Visibility.Hidden;
                            else
                                rbGrupoParticipFat.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("CMC_CLI_FAT"))
                        {
                            if (!item.permissao)
                                btnCliParticipacao.Visibility = Visibility.Hidden;
                            else
                                btnCliParticipacao.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("CMC_ORC_PED"))
                        {
                            if (!item.permissao)
                                rbCadOrcamentoPedido.Visibility = Visibility.Hidden;
                            else
                                rbCadOrcamentoPedido.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("CMC_ORC_SERV"))
                        {
                            if (!item.permissao)
                                rbCadOrcamentoServico.Visibility = Visibility.Hidden;
                            else
                                rbCadOrcamentoServico.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("CMC_PRECO_VED"))
                        {
                            if (!item.permissao)
                                rbProdutoDoCliente.Visibility = Visibility.Hidden;
                            else
                                rbProdutoDoCliente.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("CMC_MARKETING"))
                        {
                            if (!item.permissao)
                                rbEmailMarketing.Visibility = Visibility.Hidden;
                            else
                                rbEmailMarketing.Visibility = Visibility.Visible;
                        }

                        // The button is hidden as soon as either Telegram code is false. It is
                        // shown again at the end only when both recorded flags are true, so
                        // ABA_TELEGRAM true with GRAM_CADASTRO false keeps it hidden.
                        if (item.cod_tela.Equals("ABA_TELEGRAM") || item.cod_tela.Equals("GRAM_CADASTRO"))
                        {
                            if (!item.permissao)
                                btnConfigTelegram.Visibility = Visibility.Hidden;
                        }

                        if (item.cod_tela.Equals("ABA_TELEGRAM"))
                            permission_project_access = item.permissao;

                        if (item.cod_tela.Equals("GRAM_CADASTRO"))
                            permission_erp_worker_access = item.permissao;

                        if (item.cod_tela.Equals("CMC_RELT_TICKET"))
                        {
                            if (!item.permissao)
                                TicketMedio.Visibility = Visibility.Hidden;
                            else
                                TicketMedio.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("CAD_CLIENTE"))
                        {
                            if (!item.permissao)
                                rbCadCliente.Visibility = Visibility.Hidden;
                            else
                                rbCadCliente.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("CAD_FORNE"))
                        {
                            if (!item.permissao)
                                rbCadFornecedor.Visibility = Visibility.Hidden;
                            else
                                rbCadFornecedor.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("CAD_TRANS"))
                        {
                            if (!item.permissao)
                                rbCadTransportador.Visibility = Visibility.Hidden;
                            else
                                rbCadTransportador.Visibility = Visibility.Visible;
                        }

                        if (item.cod_tela.Equals("CAD_FUNC"))
                        {
                            if (!item.permissao)
                                rbCadFuncionarios.Visibility = Visibility.Hidden;
                            else
                                rbCadFuncionarios.Visibility = Visibility.Visible;
                        }
                        if (item.cod_tela.Equals("CAD_REP"))
                        {
                            if (!item.permissao)
                                rbCadRepresentante.Visibility = Visibility.Hidden;
                            else
                                rbCadRepresentante.Visibility = Visibility.Visible;
                        }
                    }
                }


                // This runs after the loop, so it overrides any earlier hiding only when no false
                // value was recorded for either Telegram code.
                if (permission_project_access && permission_erp_worker_access)
                    btnConfigTelegram.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Leaves change-password mode. The next btnOK_Click logs in instead, because it checks
        /// gridConfirmacao's visibility.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            edSenhaAtual.Password = "";
            edNovaSenha.Password = "";
            edConfSenha.Password = "";

            txtTrocSenha.Visibility = Visibility.Visible;
            gridConfirmacao.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Enters change-password mode from the login panel and prefills the last remembered user
        /// name.
        /// </summary>
        private void txtTrocSenha_MouseUp(object sender, MouseButtonEventArgs e)
        {
            txtTrocSenha.Visibility = Visibility.Hidden;
            gridConfirmacao.Visibility = Visibility.Visible;
            edtUser.Text = Properties.Settings.Default.ultimo_usuario;
        }

        /// <summary>
        /// Shows the login panel over the window and then closes every tab through FechaTodasAbas.
        /// </summary>
        private void btnLogoff_Click(object sender, RoutedEventArgs e)
        {
            edtUser.Text = "";
            edSenhaAtual.Password = "";
            edNovaSenha.Password = "";
            edConfSenha.Password = "";
            GridLogin.Visibility = Visibility.Visible;
            FechaTodasAbas();
        }

        /// <summary>
        /// Opens change-password mode from the ribbon while logged in. After a successful change
        /// btnOK_Click hides only gridConfirmacao, so GridLogin stays visible and the user signs in
        /// again.
        /// </summary>
        private void RibbonMenuItem_Click(object sender, RoutedEventArgs e)
        {
            txtTrocSenha.Visibility = Visibility.Hidden;
            GridLogin.Visibility = Visibility.Visible;
            gridConfirmacao.Visibility = Visibility.Visible;
            edtUser.Text = Properties.Settings.Default.ultimo_usuario;
        }

        /// <summary>
        /// Returns a high-priority message with a fixed recipient, sender and subject but no body.
        /// IsBodyHtml means any body a caller adds is sent as HTML.
        /// </summary>
        protected MailMessage PreparaMail()
        {
            MailMessage message = new MailMessage();
            message.To.Add(new MailAddress("contato@empresa.example"));
            message.From = new MailAddress("contato@empresa.example", "Você tem um titulo novo");
            message.Subject = "Teste de envio de Boleto Bancário";
            message.IsBodyHtml = true;
            message.Priority = MailPriority.High;

            return message;
        }

        /// <summary>
        /// The chosen file is first stored as the current user's wallpaper through
        /// auxFoto.GravarPapelParede and then shown at once, so the change appears without waiting
        /// for CarregaPapelParede on the next login.
        /// </summary>
        private async void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Image Files(*.BMP;*.JPG;*.PNG;*.GIF)|*.BMP;*.JPG;*.PNG*;.GIF|All files (*.*)|*.*";

            if (dlg.ShowDialog() == true)
            {
                await auxFoto.GravarPapelParede(SharedVariables.apps.StrConn, SharedVariables.apps.id_user, dlg.FileName);
                // The image is decoded from an open read stream assigned to StreamSource between
                // BeginInit and EndInit. The Image control only passes that source on to the
                // brush.
                System.IO.Stream stream = System.IO.File.Open(dlg.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                BitmapImage imgsrc = new BitmapImage();
                imgsrc.BeginInit();
                imgsrc.StreamSource = stream;
                imgsrc.EndInit();

                // Create ImageBrush.
                ImageBrush myBrush = new ImageBrush();
                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                image.Source = imgsrc;
                myBrush.ImageSource = image.Source;

                GridWallPaper.Background = myBrush;
            }
        }
    }
}
