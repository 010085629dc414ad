/*
 * Walks the user through a first-time local PostgreSQL setup. A database dump shipped with the
 * application is copied on a background thread into a temp folder under the user's documents.
 * After the user scrolls through the tutorial and enters the postgres password, a worker thread
 * creates a login role, creates the database and runs pg_restore on the copied dump, sending
 * progress and errors back to the UI through the dispatcher. Every database helper reads the
 * connection string in SharedVariables.apps.StrConn, so the worker switches it from the postgres
 * account to the new role before creating the database. On success the temp folder is removed, and
 * the Done button restarts the application.
 */
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace EvreVik.Custom_Control
{
    public partial class tuto_postgres : UserControl
    {
        /// <summary>
        /// Used only in RestauraBanco, to find the PostgreSQL binaries folder from the current
        /// connection string.
        /// </summary>
        classPostgreSQLBackup bp = new classPostgreSQLBackup();

        App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Banco is spliced into the CREATE DATABASE text. Porta stays empty until btnOkSenha_Click
        /// fills it, and RestauraBanco passes it to pg_restore as the -p argument.
        /// </summary>
        string Banco = "ZALLENIX", Porta = "";
        public tuto_postgres()
        {
            InitializeComponent();

            TutoInstalPostgres.Visibility = Visibility.Visible;
            gridProgresBar.Visibility = Visibility.Hidden;
            gridBtnsAvancar.Visibility = Visibility.Hidden;

            // Starts copying the dump right away, so it is likely in place by the time the user
            // reaches the login step.
            startDownload();
        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Tries a named browser executable first; if that cannot be started, the catch
                // hands the URL to the shell's default handler.
                System.Diagnostics.Process.Start("chrome.exe", "https://www.enterprisedb.com/downloads/postgres-postgresql-downloads");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Process.Start("https://www.enterprisedb.com/downloads/postgres-postgresql-downloads");
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scroll = (ScrollViewer)sender;

            // Fires on every scroll event at the bottom or past offset 2920, so startDownload can
            // be called many times. It returns early once the dump exists, and any later copy
            // attempt that hits an existing file throws inside its thread and is swallowed.
            if (scroll.VerticalOffset == scroll.ScrollableHeight || scroll.VerticalOffset >= 2920)
            {
                startDownload();
                gridBtnsAvancar.Visibility = Visibility.Visible;
            }

        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            TutoInstalPostgres.Visibility = Visibility.Hidden;
            // Clears the same shared flag that the other exit paths clear.
            SharedVariables.apps.MostrarTutoPostgres = false;

        }

        private void btnComecar_Click(object sender, RoutedEventArgs e)
        {
            // iniciando o serviço do PostgreSQL se estiver parado
            try
            {
                // The service name is fixed to postgresql-10. Any failure, such as the service
                // being absent or access being denied, is swallowed so the login grid still
                // appears. Start is not awaited, and btnOkSenha_Click repeats this check.
                System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("postgresql-10");
                if (sc.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                    sc.Start();
                }
            }
            catch (Exception ep)
            {
            }
            GridLogin.Visibility = Visibility.Visible;
            gridBtnsAvancar.Visibility = Visibility.Hidden;
        }

        private void btnCancelarLoguin_Click(object sender, RoutedEventArgs e)
        {
            // Clears the typed password before the login grid is hidden.
            edtSenha.Password = "";
            GridLogin.Visibility = Visibility.Hidden;
            TutoInstalPostgres.Visibility = Visibility.Hidden;
            SharedVariables.apps.MostrarTutoPostgres = false;
        }

        private void btnFeito_Click(object sender, RoutedEventArgs e)
        {
            GridLogin.Visibility = Visibility.Hidden;
            TutoInstalPostgres.Visibility = Visibility.Hidden;
            SharedVariables.apps.MostrarTutoPostgres = false;
            string PathMeusDocumentos = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string tempPath = PathMeusDocumentos + "\\TempZALLENIX";
            try
            {
                // Deletes the temp folder and the dump inside it; a failure, such as the folder
                // already being gone, is ignored.
                Directory.Delete(tempPath,true);
            }
            catch(Exception dr)
            {
                
            }
            
            
            // Starts a new instance of the application's own executable and then shuts this one
            // down, so the app comes back up against the new database.
            System.Diagnostics.Process.Start(System.Windows.Application.ResourceAssembly.Location);
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Copies BancoDados\zallenix.dmp from the application base directory to
        /// Documents\TempZALLENIX\zallenix.dmp, which is where RestauraBanco later reads it.
        /// </summary>
        private void startDownload()
        {

            string PathMeusDocumentos = System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.Personal);
            string tempPath = PathMeusDocumentos + "\\TempZALLENIX";
            // Nothing to do if the dump is already there. The folder is created here on the UI
            // thread, before the worker thread starts.
            if (File.Exists(tempPath + "\\zallenix.dmp"))
            {
                return;
            }

            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            Thread t = new Thread(delegate ()
            {
                try
                {
                    // Appends to the captured local, producing the same temp path that was built
                    // above.
                    PathMeusDocumentos += "\\TempZALLENIX";
                    if (!Directory.Exists(PathMeusDocumentos))
                    {
                        Directory.CreateDirectory(PathMeusDocumentos);
                    }
                    string fileDestino = PathMeusDocumentos + "\\zallenix.dmp";
                    string fileOrigem = AppDomain.CurrentDomain.BaseDirectory.ToString() + "BancoDados\\zallenix.dmp";
                    try
                    {
                        // Copies without overwrite. Any error is discarded, so a failed copy only
                        // shows up later, when pg_restore cannot read the file and the restore
                        // reports failure.
                        File.Copy(fileOrigem, fileDestino);
                        // The dispatched action is empty.
                        Application.Current.Dispatcher.BeginInvoke(
                               DispatcherPriority.Normal, new Action(()
                                   =>
                               {

                               }
                               ));

                    }
                    catch (Exception ex)
                    {
                    }


                }
                catch (Exception ep)
                {
                }
            });
            t.Start();
        }

        private void btnOkSenha_Click(object sender, RoutedEventArgs e)
        {
            // iniciando o serviço do PostgreSQL se estiver parado
            try
            {
                System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("postgresql-10");
                if (sc.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                    sc.Start();
                }
            }
            catch (Exception ep)
            {
            }

            // An empty or whitespace-only password stops the flow here; a blank port falls back to
            // PostgreSQL's default, 5432.
            if (edtSenha.Password.Trim().Equals(""))
            {
                MessageBox.Show("Não podemos continuar sem sua senha!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (edtPorta.Text.Trim().Equals(""))
                edtPorta.Text = "5432";

            gridProgresBar.Visibility = Visibility.Visible;
            btnOkSenha.IsEnabled = false;
            // Port and password are read on the UI thread because the worker thread cannot touch
            // the controls.
            Porta = edtPorta.Text.Trim();
            string Senha = edtSenha.Password.Trim();
            
            Thread t = new Thread(delegate ()
            {
                // The first stage connects as postgres, using the password the user typed, to the
                // postgres maintenance database.
                SharedVariables.apps.StrConn = "Server=localhost; Port=" + Porta + "; Database=postgres; User Id= postgres; Password=" + Senha;

                Application.Current.Dispatcher.BeginInvoke(
                       DispatcherPriority.Normal, new Action(()
                    => { txtInfo.Text = "Criando usuários SSL..."; }));

                //cria usuario SSL
                string erro = CriaUsuarioSSL() ?? ExecSQL("ALTER ROLE zallenix REPLICATION;");
                // On error the progress bar is hidden and OK is enabled again, so the user can
                // retry with another password or port.
                if (erro != null)
                {
                    // exibe uma mensagem que algo deu errado e deixa tentar de novo.
                    Application.Current.Dispatcher.BeginInvoke(
                       DispatcherPriority.Normal, new Action(()
                           => {
                               gridProgresBar.Visibility = Visibility.Hidden;
                               txtInfo.Text = "Algo deu Errado... " + erro;
                               btnOkSenha.IsEnabled = true;
                           }));
                    return;
                }

                // From here on every helper connects as the zallenix role, which CREATE ROLE gave
                // superuser rights.
                SharedVariables.apps.StrConn = "Server=localhost; Port=" + Porta + "; Database=postgres; User Id= zallenix; Password=DB_PASSWORD_PLACEHOLDER";

                Application.Current.Dispatcher.BeginInvoke(
                       DispatcherPriority.Normal, new Action(()
                    => { txtInfo.Text = "Criando banco de dados SSL..."; }));
                // Cria banco ZALLENIX
                CriaBancoDeDados();

                Application.Current.Dispatcher.BeginInvoke(
                       DispatcherPriority.Normal, new Action(()
                    => { txtInfo.Text = "Criando tabelas do banco de dados SSL..."; }));
                // RestauraBanco also returns true without restoring when the data is already
                // present.
                if (RestauraBanco())
                {
                    Application.Current.Dispatcher.BeginInvoke(
                       DispatcherPriority.Normal, new Action(()
                           => {
                               gridProgresBar.Visibility = Visibility.Hidden;
                               txtInfo.Text = "Banco de dados pronto...";
                               // exibindo o butão para reiniciar o App.
                               gridBotoes.Visibility = Visibility.Hidden;
                               btnFeito.Visibility = Visibility.Visible;
                           }));
                    // The temp folder is removed only on success, so the dump remains available
                    // for another attempt after a failure.
                    string PathMeusDocumentos = System.Environment.GetFolderPath(
                          System.Environment.SpecialFolder.Personal);
                    string tempPath = PathMeusDocumentos + "\\TempZALLENIX";
                    try
                    {
                        Directory.Delete(tempPath,true);
                    }
                    catch(Exception dr)
                    {
                        
                    }
                }
                else
                {
                    // exibe uma mensagem que algo deu errado.
                    Application.Current.Dispatcher.BeginInvoke(
                       DispatcherPriority.Normal, new Action(()
                           => { txtInfo.Text = "Algo deu Errado..."; }));
                }


            });

            t.Start();
        }

        /// <summary>
        /// Runs one non-query statement with the current StrConn. It returns null on success or the
        /// exception message on failure, which lets callers chain steps with ??.
        /// </summary>
        private string ExecSQL(string SQL)
        {
            try
            {
                using (NpgsqlConnection conexao = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    conexao.Open();
                    using (NpgsqlCommand dc = new NpgsqlCommand(SQL, conexao))
                    {
                        dc.ExecuteNonQuery();
                        conexao.Close();
                    }
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return null;
        }

        /// <summary>
        /// Same null-or-message contract as ExecSQL. A duplicate_object error counts as success, so
        /// running the setup a second time gets past this step.
        /// </summary>
        private string CriaUsuarioSSL()
        {
            try
            {
                using (NpgsqlConnection conexao = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    conexao.Open();
                    using (NpgsqlCommand dc = new NpgsqlCommand("CREATE ROLE zallenix PASSWORD 'DB_PASSWORD_PLACEHOLDER' SUPERUSER CREATEDB CREATEROLE INHERIT LOGIN", conexao))
                    {
                        dc.ExecuteNonQuery();
                        conexao.Close();
                    }
                }
            }
            catch (PostgresException e) when (e.SqlState == PostgresErrorCodes.DuplicateObject)
            {
                // o usuário zallenix já existe (configuração feita antes)
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return null;
        }

        /// <summary>
        /// Sends CREATE DATABASE (template0, UTF8, a fixed Windows Portuguese collation) and ALTER
        /// DATABASE OWNER as one command. Every error is ignored.
        /// </summary>
        private void CriaBancoDeDados()
        {
            try
            {
                using (NpgsqlConnection conexao = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    conexao.Open();
                    using (NpgsqlCommand dc =
                        new NpgsqlCommand("CREATE DATABASE \"" + Banco + "\" WITH TEMPLATE = template0 ENCODING = 'UTF8' LC_COLLATE = 'Portuguese_Brazil.1252' LC_CTYPE = 'Portuguese_Brazil.1252'; " +
                        "ALTER DATABASE \"" + Banco + "\" OWNER TO zallenix;", conexao))
                    {
                        dc.ExecuteNonQuery();
                        conexao.Close();
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// True only when the clifor row with id_clifor '-1' exists and its cnpj_cpf is not null.
        /// No row, a null value or any error, such as the table not existing in a fresh database,
        /// gives false.
        /// </summary>
        bool BuscaCadastro()
        {
            try
            {
                using (NpgsqlConnection conexao = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    conexao.Open();
                    using (NpgsqlCommand dc =
                        new NpgsqlCommand("select cnpj_cpf from clifor where id_clifor ='-1'", conexao))
                    {
                        NpgsqlDataReader DR = dc.ExecuteReader(System.Data.CommandBehavior.Default);
                        if (DR.HasRows)
                        {
                            while (DR.Read())
                            {
                                if (DR.IsDBNull(DR.GetOrdinal("cnpj_cpf")))
                                    return false;
                                else
                                    return true;
                            }
                        }
                        DR.Close();
                    }
                }
            }
            catch (Exception e)
            {
            }
            return false;
        }

        private bool RestauraBanco()
        {
            // Skips the restore when that record already exists, so a repeated setup does not
            // restore over existing data.
            if (BuscaCadastro() == true)
            {
                return true;
            }
            // pg_restore.exe is expected in the folder returned by BuscaCaminhoDataBase for the
            // current connection.
            string pgRestorePath = bp.BuscaCaminhoDataBase(SharedVariables.apps.StrConn) + "/pg_restore.exe";


            string myPath = System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.Personal);

            myPath += "\\TempZALLENIX";
            if (!Directory.Exists(myPath))
            {
                Directory.CreateDirectory(myPath);
            }

            myPath += "\\zallenix.dmp";

            // PGPASSWORD is set in this process's environment so the child pg_restore inherits it
            // and does not prompt for a password.
            System.Environment.SetEnvironmentVariable("PGPASSWORD", "DB_PASSWORD_PLACEHOLDER");
            // The target database name matches Banco. -v turns on verbose output, and the dump
            // path is quoted in case the documents folder contains spaces.
            string Arguments = " -h localhost -p " + Porta + " -U zallenix -d \"ZALLENIX\" --role=\"zallenix\" -v \"" + myPath + "\"";


            System.Diagnostics.ProcessStartInfo processInfo = new System.Diagnostics.ProcessStartInfo();
            processInfo.FileName = pgRestorePath;
            processInfo.Arguments = Arguments;
            processInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;


            try
            {
                // Blocks the worker thread until pg_restore exits. Only exit code 0 counts as
                // success, and a process that fails to start returns false.
                using (System.Diagnostics.Process exeProcess = System.Diagnostics.Process.Start(processInfo))
                {
                    exeProcess.WaitForExit();
                    return exeProcess.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the help video in the in-app player; if that throws, the video is opened
                // through the shell's default handler instead.
                myPlayer player = new myPlayer();
                player.PassaURL("Y09Qctw3J04");
                player.Show();
            }
            catch (Exception ep)
            {
                System.Diagnostics.Process.Start("https://www.youtube.com/watch?v=Y09Qctw3J04");
            }

        }
    }
}
