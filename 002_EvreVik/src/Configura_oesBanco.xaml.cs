/*
 * Window for choosing, editing, adding and deleting the database connection entries stored in the
 * local SQLite table ConfigGerais, and for turning the chosen entry into the PostgreSQL connection
 * string in SharedVariables.apps.StrConn. BuscaConfig loads every row into appr.ListConfigSQLite
 * and the combo box; picking an entry fills the text boxes, and OK writes them back as an update
 * or an insert depending on InsertOuEdite. After a successful save to localhost, when the named
 * database cannot be found, the bundled SQL script is copied to a Documents subfolder and a
 * background thread creates the role and the database and runs psql, closing the window when it
 * ends. A scan of the local network can fill the host box with a machine that accepts connections
 * on the port. Retorno records a successful save and becomes the DialogResult when the window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Data.Sqlite;
using Npgsql;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading;
using ViewModel;
using System.IO;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for ConfiguraçoesBanco.xaml
    /// </summary>
    public partial class ConfiguraçoesBanco : Window
    {
        /// <summary>
        /// Turns the logo bytes read in BuscaConfig into the image value each entry carries; null
        /// bytes are passed through as they are.
        /// </summary>
        private classFoto auxFoto = new classFoto();

        App app = Application.Current as App;
        ConfigRegionais cr = new ConfigRegionais();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// "E" makes OK update the selected row and "I", set by btnAddBase_Click, makes it insert a
        /// new one; it goes back to "E" after a successful insert and on Cancel.
        /// </summary>
        private string InsertOuEdite = "E";
        /// <summary>
        /// Holds the id of the entry last picked in the combo box.
        /// </summary>
        private int IdBase = 1;
        /// <summary>
        /// Becomes true only after a save succeeds; Window_Closing copies it into DialogResult, so
        /// the caller learns whether anything was saved however the window is closed.
        /// </summary>
        bool Retorno = false;
        /// <summary>
        /// True from the moment the local database setup starts until its background thread
        /// finishes, whether or not it succeeded.
        /// </summary>
        bool RestaurandoBanco = false;
        /// <summary>
        /// Last octet tried by ChamaTarefa and PING; ChamaTarefa never lets it pass 255.
        /// </summary>
        int Sufixo = 1;
        string NovoIP = "";
        /// <summary>
        /// Port copied from edtPorta when a scan starts, so every probe uses the value typed at
        /// that moment.
        /// </summary>
        private string Porta = "";

        /// <summary>
        /// Stops PING from probing further; it is set once a host accepts a connection and cleared
        /// at the start of each scan.
        /// </summary>
        bool CancelaBuscaIP = false;


        /// <summary>
        /// Loads the entries before anything else so the preferred one fills the boxes. In version
        /// type "L" with a logged-in user (id_user other than -1) the user and password boxes are
        /// disabled, so only the stored credentials can be saved.
        /// </summary>
        public ConfiguraçoesBanco()
        {
            InitializeComponent();
            btnAddBase.Visibility = Visibility.Hidden;
            BuscaConfig();
            if (SharedVariables.apps.TipoVersao.Equals("L") && !(SharedVariables.apps.id_user == -1))
            {
                edtUser.IsEnabled = false;
                edtSenha.IsEnabled = false;
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' literal in the SQLite
        /// statements; for example O'Neil becomes O''Neil. Null becomes an empty string.
        /// </summary>
        private static string EscapaSql(string valor)
        {
            return valor == null ? "" : valor.Replace("'", "''");
        }

        /// <summary>
        /// Rebuilds the entry list from every ConfigGerais row, binds it to the combo box and
        /// selects the preferred entry. Because a new collection replaces the old one, in-memory
        /// changes such as names typed in the combo are dropped, which is how Cancel discards them.
        /// </summary>
        private void BuscaConfig()
        {
            appr.ListConfigSQLite = new ObservableCollection<ListConfigRegionais>();

            using (SqliteConnection conn = new SqliteConnection(@"Data Source=" + app.SqliteConx))
            {
                conn.Open();
                //db settings
                string zSql = "select * from ConfigGerais";
                using (SqliteCommand comm = new SqliteCommand(zSql, conn))
                using (SqliteDataReader dr = comm.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        byte[] bytearray = null;
                        // A NULL imgLogo leaves bytearray null, and that null is what
                        // DecodificarFoto receives.
                        if (dr["imgLogo"] != null && !Convert.IsDBNull(dr["imgLogo"]))
                        {
                            bytearray = (byte[])dr["imgLogo"];
                        }
                        // VersaoWeb "N" maps to false and any other value, an empty one included,
                        // to true; tipo_bobina is converted with Aux.StringToInt.
                        appr.ListConfigSQLite.Add(new ListConfigRegionais(Convert.ToInt16(dr["id"].ToString()), dr["NomeConexao"].ToString(),
                                                        dr["DatabaseName"].ToString(),
                                                        dr["IpServer"].ToString(),
                                                        dr["Porta"].ToString(),
                                                        dr["User_Id"].ToString(),
                                                        dr["senha"].ToString(),
                                                        "", "",
                                                        dr["caminho_certificado"].ToString(),
                                                        dr["senha_certificado"].ToString(),
                                                        dr["info_certificado"].ToString(),
                                                        dr["mostrar_produto_inativo"].ToString(),
                                                        dr["habilit_pdv"].ToString(),
                                                        dr["NomeCliente"].ToString(),
                                                        dr["CNPJ"].ToString(),
                                                        dr["preferencial"].ToString(),
                                                        auxFoto.DecodificarFoto(bytearray),
                                                        dr["impressora_pdv"].ToString(),
                                                        dr["VersaoWeb"].ToString().Equals("N")?false:true,
                                                        dr["chaveSecreta"].ToString(),
                                                        Aux.StringToInt(dr["tipo_bobina"].ToString())));
                    }
                }

                conn.Close();
            }
            // The collection was replaced above, so ItemsSource has to be assigned again for the
            // combo box to show the new list.
            cbxNameConexao.ItemsSource = appr.ListConfigSQLite;

            //seleciona a preferencial
            foreach (ListConfigRegionais m in appr.ListConfigSQLite)

            {
                // The loop does not stop at the first match, so when several rows are marked "S"
                // the last one stays selected; when none is, nothing is selected and the boxes
                // keep their old text.
                if (m.preferencial.Equals("S"))
                {
                    cbxNameConexao.SelectedItem = m;
                }
            }
        }

        /// <summary>
        /// Copies the picked entry into the edit boxes and decides whether the network scan button
        /// is offered.
        /// </summary>
        private void cbxNameConexao_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while the list is being replaced or after it is emptied; then
            // the boxes are left unchanged.
            if (cbxNameConexao.SelectedItem == null) return;
            List<object> itensApagar = new List<object> { };
            itensApagar.Add(cbxNameConexao.SelectedItem);
            // A foreach over a one-item list casts SelectedItem to ListConfigRegionais; an item of
            // any other type would throw InvalidCastException here.
            foreach (ListConfigRegionais m in itensApagar)
            {
                IdBase = m.id;
                edtDBName.Text = m.DatabaseName;
                edtIp.Text = m.IpServer;
                edtPorta.Text = m.Porta;
                edtUser.Text = m.User_Id;
                edtSenha.Password = m.senha;

                edtMonitorIp.Text = m.MonitorIp;
                edtMonitorPorta.Text = m.MonitorPorta;
            }


            // A local server needs no search, so for "localhost" the scan button and its progress
            // bar are hidden, the same rule edtIp_TextChanged applies.
            if (edtIp.Text.Trim().Equals("localhost"))
            {
                btnBuscaIPServ.Visibility = Visibility.Hidden;
                Progres.Visibility = Visibility.Hidden;
            } else
            {
                btnBuscaIPServ.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Botão que confirma as alterações ou salva uma conexão nova.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in this order and the first that fails shows its message and returns
            // before anything is written. For a port that holds a dot or converts to 0, the box is
            // reset to 5432.
            if (edtDBName.Text.Trim().Equals(""))
            {
                MessageBox.Show("O nome da Base de dados é Obrigatório.", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            } 
            else if(edtIp.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Ip/Host do banco de dados é Obrigatório.", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            } else if (edtPorta.Text.Contains(".") || Aux.StringToInt(edtPorta.Text)== 0)
            {
                MessageBox.Show("O número da porta está errado! O Nº padrão é 5432", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtPorta.Text = "5432";
                return;
            }
            else if (edtPorta.Text.Trim().Equals(""))
            {
                MessageBox.Show("O número da porta é Obrigatório.O Nº padrão é 5432", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtPorta.Text = "5432";
                return;
            }
            else if (edtUser.Text.Trim().Equals(""))
            {
                MessageBox.Show("O nome do usuario Postgres é Obrigatório.", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            } 
            else if(edtSenha.Password.Trim().Equals(""))
            {
                MessageBox.Show("O nome do usuario Postgres é Obrigatório.", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            //Versão Web...
            string webv = "N";
            // "WEB" in any casing is stored as "Web" with VersaoWeb 'S', any casing of localhost
            // as "localhost", and any other text trimmed as typed. StrConn further down uses the
            // box text itself, so "LocalHost" is stored as "localhost" but connects with
            // Server=LocalHost.
            string ipserver = "localhost";
            if (edtIp.Text.ToUpper().Trim().Equals("WEB"))
            {
                webv = "S";
                ipserver = "Web";
            }
            else if (edtIp.Text.ToUpper().Trim().Equals("LOCALHOST"))
            {
                webv = "N";
                ipserver = "localhost";
            } else
            {
                webv = "N";
                ipserver = edtIp.Text.Trim();
            }

            if (InsertOuEdite.Equals("E"))
            {

                List<object> itensApagar = new List<object> { };
                itensApagar.Add(cbxNameConexao.SelectedItem);
                foreach (ListConfigRegionais m in itensApagar)
                {
                    // Casting a null SelectedItem in the foreach gives a null m rather than an
                    // exception, which is how a missing selection is detected.
                    if (m == null)
                    {
                        MessageBox.Show("Você precisa selecinar uma conexão!.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        cbxNameConexao.IsDropDownOpen = true;
                        return;
                    }
                    // Every row loses its preferred mark first so the saved row ends up the only
                    // one with 'S'; if this statement fails, nothing more is written and Retorno
                    // stays false.
                    string zSql = "update ConfigGerais set preferencial='N';";
                    if (cr.Exec_SQLite(zSql))
                    {
                        // The name comes from the combo box text, which may have been typed over,
                        // and the row is matched by the selected entry's id.
                        zSql = "update ConfigGerais set NomeConexao='" + EscapaSql(cbxNameConexao.Text.Trim()) + "', DatabaseName='" + EscapaSql(edtDBName.Text.Trim()) + "', IpServer='"+ EscapaSql(ipserver) + "', Porta ='" + EscapaSql(edtPorta.Text.Trim()) + "', User_Id='" + EscapaSql(edtUser.Text.Trim()) + "', senha='" + EscapaSql(edtSenha.Password.Trim())
                          + "', MonitorIp='" + EscapaSql(edtMonitorIp.Text.Trim()) + "', MonitorPorta='" + EscapaSql(edtMonitorPorta.Text.Trim()) + "', preferencial ='S', VersaoWeb='"+ webv + "' where id = '" + m.id.ToString() + "'";
                        if (cr.Exec_SQLite(zSql))
                        {
                            // The in-memory entry is made to match the saved row so the combo box
                            // shows the new values without a reload.
                            m.DatabaseName = edtDBName.Text.Trim();
                            m.IpServer = edtIp.Text.Trim();
                            m.Porta = edtPorta.Text.Trim();
                            m.User_Id = edtUser.Text.Trim();
                            m.senha = edtSenha.Password.Trim();
                            m.MonitorIp = edtMonitorIp.Text.Trim();
                            m.MonitorPorta = edtMonitorPorta.Text.Trim();
                            m.preferencial = "S";
                            // Key=value string for Npgsql built from the raw box texts;
                            // VerificaSeDataBaseExiste connects with it right after the save.
                            SharedVariables.apps.StrConn = "Server=" + edtIp.Text.Trim() + ";Port=" + edtPorta.Text.Trim() + ";Database=" + edtDBName.Text.Trim() + "; User Id = " + edtUser.Text.Trim() + ";Password=" + edtSenha.Password.Trim();
                            Retorno = true;
                        }
                    }
                }
            }
            else
            {
                string zSql = "update ConfigGerais set preferencial='N';";
                if (cr.Exec_SQLite(zSql))
                {
                    // A new row gets monitor host localhost and port 3434, empty certificate
                    // fields, mostrar_produto_inativo 'S', habilit_pdv 'N' and is made the
                    // preferred one.
                    zSql = "insert into ConfigGerais (NomeConexao, DatabaseName, IpServer, Porta, User_Id, senha, MonitorIp, MonitorPorta, caminho_certificado, senha_certificado, mostrar_produto_inativo, habilit_pdv, preferencial, VersaoWeb) " +
                        "values ('" + EscapaSql(cbxNameConexao.Text.Trim()) + "', '" + EscapaSql(edtDBName.Text.Trim()) + "', '"+ EscapaSql(ipserver) + "', '" + EscapaSql(edtPorta.Text.Trim()) + "', '" + EscapaSql(edtUser.Text.Trim()) + "', '" + EscapaSql(edtSenha.Password.Trim()) + "', 'localhost', '3434', '', '', 'S', 'N', 'S', '"+ webv +"');";

                    if (cr.Exec_SQLite(zSql))
                    {
                        // Back to edit mode so a second click on OK updates this row instead of
                        // inserting it again.
                        InsertOuEdite = "E";
                        // The entry's id is the value cr.MaxId() returns right after the insert;
                        // it gets the same fixed defaults as the row, with tipo_bobina 80.
                        appr.ListConfigSQLite.Add(new ListConfigRegionais(cr.MaxId(), cbxNameConexao.Text.Trim(), edtDBName.Text.Trim(), ipserver, edtPorta.Text.Trim(), edtUser.Text.Trim(), edtSenha.Password.Trim(), "localhost", "3434", "", "", "", "S", "N", "",
                            "", "S", null, "", webv.Equals("N") ? false : true, "", 80));
                        SharedVariables.apps.StrConn = "Server=" + edtIp.Text.Trim() + ";Port=" + edtPorta.Text.Trim() + ";Database=" + edtDBName.Text.Trim() + "; User Id = " + edtUser.Text.Trim() + ";Password=" + edtSenha.Password.Trim();
                        Retorno = true;
                    }
                }
            }

            if (Retorno)
            {
                MessageBox.Show("Salvo com sucesso!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // A database not yet on this machine's server is created first (role, database,
                // BancoDados\zallenix.sql with psql); RestaurarBancoDeDados closes the window when
                // it is ready. Its steps address localhost, so only a local server gets one.
                if (ipserver.Equals("localhost") && VerificaSeDataBaseExiste() == 0)
                {
                    // startDownload copies the script on its own thread and RestarBancoDeDados
                    // works on another; returning here keeps the window open with the loader
                    // visible until that thread sets DialogResult.
                    RestaurandoBanco = true;
                    Loader.Visibility = Visibility.Visible;
                    startDownload();
                    RestaurarBancoDeDados(edtDBName.Text.Trim(), edtUser.Text.Trim(), edtSenha.Password.Trim());
                    return;
                }

                // Setting DialogResult closes the dialog; Window_Closing then assigns Retorno,
                // which is true at this point.
                DialogResult = true;
            } else MessageBox.Show("Ops... Algo deu errado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Botão Cancela o processo
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The rows are reloaded from SQLite so edits made only in memory are discarded before
            // the window closes; Window_Closing still replaces this false with Retorno.
            InsertOuEdite = "E";
            SharedVariables.apps.MostrarTutoPostgres = false;
            BuscaConfig();
            DialogResult = false;
        }

        /// <summary>
        /// Botão que ativa a inserção de novas conexões.
        /// </summary>
        private void btnAddBase_Click(object sender, RoutedEventArgs e)
        {
            // Empties the boxes for a new entry; the monitor boxes are not cleared, but an insert
            // writes its fixed monitor values anyway.
            InsertOuEdite = "I";
            cbxNameConexao.Text = "";
            edtDBName.Text = "";
            edtIp.Text = "";
            edtPorta.Text = "";
            edtUser.Text = "";
            edtSenha.Password = "";
        }

        private void cbxNameConexao_MouseEnter(object sender, MouseEventArgs e)
        {
            // The add button shows while the pointer is over the combo box or over the button
            // itself and hides on leaving either; moving from the combo onto the button hides it
            // and the button's MouseEnter shows it again.
            btnAddBase.Visibility = Visibility.Visible;
        }

        private void cbxNameConexao_MouseLeave(object sender, MouseEventArgs e)
        {
            btnAddBase.Visibility = Visibility.Hidden;
        }

        private void btnAddBase_MouseLeave(object sender, MouseEventArgs e)
        {
            btnAddBase.Visibility = Visibility.Hidden;
        }

        private void btnAddBase_MouseEnter(object sender, MouseEventArgs e)
        {
            btnAddBase.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Botão que apaga uma linha do banco de dados.
        /// </summary>
        private void btnRemoveBase_Click(object sender, RoutedEventArgs e)
        {
            int id = 0;
            // The remove button's DataContext is the entry it was created for, which need not be
            // the selected one.
            object item = ((Button)sender).DataContext;
            if (item == null) return;
            string name_Conx = "";
            List<object> itensApagar = new List<object> { };
            itensApagar.Add(item);
            foreach (ListConfigRegionais m in itensApagar)
            {
                id = m.id;
                name_Conx = m.NomeConexao;
            }
            // At least one entry is always kept, so the last one cannot be deleted.
            if (appr.ListConfigSQLite.Count <= 1)
            {
                MessageBox.Show("Essa base de dados não pode ser excluida!", "SSL - SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            MessageBoxResult result = MessageBox.Show("Deseja apagar as configuraçõs desta base de dados? \r\n\r\n"+name_Conx, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
            //sqlite.
            string zSql = "delete from ConfigGerais where id ='" + id.ToString() + "'";
            if (cr.Exec_SQLite(zSql))
            {
                foreach (ListConfigRegionais m in itensApagar)
                {
                    if (m.id == id)
                    {
                        appr.ListConfigSQLite.Remove(m);
                        cbxNameConexao.Items.Refresh();
                        // After the removal the first remaining entry is selected, and only that
                        // entry is marked preferred in memory (the loop breaks after one); the
                        // rows in SQLite keep their marks.
                        cbxNameConexao.SelectedIndex = 0;
                        foreach (ListConfigRegionais mm in appr.ListConfigSQLite)
                        {
                            mm.preferencial = "S";
                            break;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// In edit mode the selected entry is renamed as the user types: NomeConexao becomes the
        /// current text plus the typed characters, so "Loj" plus "a" gives "Loja". Any error is
        /// ignored.
        /// </summary>
        private void cbxNameConexao_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (InsertOuEdite.Equals("E"))
            {
                try
                {
                    object item = ((ComboBox)sender).SelectedItem;
                    if (item == null) return;
                    List<object> itensApagar = new List<object> { };
                    itensApagar.Add(item);
                    foreach (ListConfigRegionais m in itensApagar)
                    {
                        m.NomeConexao = cbxNameConexao.Text + e.Text;
                        string k = e.Text;
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Runs on every close, including the one set off by assigning DialogResult; it reports
        /// Retorno, and after a successful save the Postgres tutorial flag is cleared.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Retorno)
            {
                SharedVariables.apps.MostrarTutoPostgres = false;
            }
            DialogResult = Retorno;
        }

        /// <summary>
        /// Connects with the StrConn saved by btnOK_Click, which names the database in the box, and
        /// looks the name up in pg_database. When that database does not exist the connection
        /// itself fails, and the catch makes the result 0 as well.
        /// </summary>
        private int VerificaSeDataBaseExiste()
        {
            using (var con = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    con.Open();
                    // Returns 1 if a database with the name in the database box exists. It
                    // returns 0 when the name is not found or on any error.
                    NpgsqlCommand command = new NpgsqlCommand("SELECT 1 as Name FROM pg_database WHERE datname=@datname", con);
                    command.Parameters.AddWithValue("datname", edtDBName.Text.Trim());
                    NpgsqlDataReader dr = command.ExecuteReader(CommandBehavior.Default);
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            return dr.GetInt32(dr.GetOrdinal("Name"));
                        }
                    }
                }
                catch (Exception yy)
                {
                    Console.WriteLine(yy.ToString());
                }
            }
            return 0;
        }

        /// <summary>
        /// Copies BancoDados\zallenix.sql from the application folder into TempZALLENIX under the
        /// user's Documents unless a copy is already there. The copy runs on a separate thread and
        /// is not waited for here.
        /// </summary>
        private void startDownload()
        {
            string PathMeusDocumentos = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string PathPeriod = PathMeusDocumentos + "\\TempZALLENIX";
            if(File.Exists(PathPeriod + "\\zallenix.sql"))
            {
                //ja existe o arquivo.
                return;
            }
            if (!Directory.Exists(PathPeriod))
            {
                Directory.CreateDirectory(PathPeriod);
            }
            Thread loadData = new Thread(delegate ()
            {
                try
                {
                    // The thread builds the folder path again from the captured Documents path and
                    // creates the folder if it has gone.
                    PathMeusDocumentos = PathMeusDocumentos + "\\TempZALLENIX";
                    if (!Directory.Exists(PathMeusDocumentos))
                    {
                        System.IO.Directory.CreateDirectory(PathMeusDocumentos);
                    }
                    string PathDestino = PathMeusDocumentos + "\\zallenix.sql";
                    string PathOrigem = AppDomain.CurrentDomain.BaseDirectory + "BancoDados\\zallenix.sql";
                    try
                    {
                        // File.Copy without overwrite throws when the target exists; that and any
                        // other copy error are ignored.
                        File.Copy(PathOrigem, PathDestino);
                    }
                    catch (Exception)
                    {

                    }
                }
                catch (Exception)
                {

                }
            });

            loadData.Start();
        }

        private void RestaurarBancoDeDados(string DBName, string User, string Senha)
        {
            // The order matters: create the role as postgres, grant REPLICATION, create the
            // database as zallenix, then run the script with psql as zallenix. The later steps use
            // zallenix whatever User is, so they depend on a role with that name.
            string StrConnSalva = SharedVariables.apps.StrConn;
            // All setup steps run on a background thread so the window stays responsive while the
            // loader and status text are shown.
            Thread loadData = new Thread(delegate ()
            {
                // The connection string and status text are set through the dispatcher because
                // they read edtPorta and edtIp, which belong to the UI thread; Invoke waits for
                // it, as the next step connects with that string.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    SharedVariables.apps.StrConn = "Server=localhost; Port=" + edtPorta.Text.Trim() + "; Database=postgres; User Id= postgres; Password=SENHA_DO_BANCO";
                    txtInfo.Text = "Criando usuários SSL...";
                }));
                //cria usuario caso eles n exista
                CriaUsuarioSSL(User, Senha);
                // ExecSQLPostGres ignores errors, so a failed grant does not stop the database
                // creation that follows.
                ExecSQLPostGres("ALTER ROLE zallenix REPLICATION;");
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    SharedVariables.apps.StrConn = "Server=" + edtIp.Text.Trim() + "; Port=" + edtPorta.Text.Trim() + "; Database=postgres; User Id= zallenix; Password=SENHA_DO_BANCO";
                    txtInfo.Text = "Criando banco de dados SSL...";
                }));
                //cria base de dados caso ela n exista
                CriaBancoDeDados(DBName);
                // The steps above connect through StrConn; from here on it is the saved
                // connection again, the one MainWindow re-runs the start with.
                SharedVariables.apps.StrConn = StrConnSalva;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    txtInfo.Text = "Criando tabelas do banco de dados SSL...";
                }));
                // True means psql was started and has exited; its exit code is not checked.
                if (RestauraBanco(DBName))
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        Loader.Visibility = Visibility.Hidden;
                        txtInfo.Text = "Banco de dados pronto...";
                        // Setting DialogResult closes the window, and Window_Closing reports the
                        // Retorno saved earlier.
                        DialogResult = true;
                    }));
                    string PathMeusDocumentos = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    string PathPeriod = PathMeusDocumentos + "\\TempZALLENIX";
                    try
                    {
                        // Removing the folder with the script copy makes the next setup copy the
                        // script again.
                        Directory.Delete(PathPeriod, true);
                        txtInfo.Text = "";
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        Loader.Visibility = Visibility.Hidden;
                        txtInfo.Text = "Algo deu Errado...";
                    }));
                }
                // Cleared after either outcome, from the background thread.
                RestaurandoBanco = false;
            });
            loadData.Start();
        }
       
        /// <summary>
        /// Creates the database from template0 with UTF8 and Windows-style Portuguese_Brazil
        /// collation, then makes postgres its owner, both in one command. PostgreSQL only allows a
        /// locale different from template1's when template0 is the template. Double quotes in the
        /// name are doubled so it stays one quoted identifier; any error, including an existing
        /// database, is ignored.
        /// </summary>
        private void CriaBancoDeDados(string DBName)
        {
            try
            {
                string nomeBanco = DBName.Replace("\"", "\"\"");
                using (var con = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    con.Open();
                    using (var cmd = new NpgsqlCommand("CREATE DATABASE \"" + nomeBanco + "\" WITH TEMPLATE = template0 ENCODING = 'UTF8' LC_COLLATE = 'Portuguese_Brazil.1252' LC_CTYPE = 'Portuguese_Brazil.1252'; " +
                                                       "ALTER DATABASE \"" + nomeBanco + "\" OWNER TO postgres;", con))
                    {
                        cmd.ExecuteNonQuery();
                        con.Close();
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Finds psql.exe in PostgreSQL\10\bin, first under Program Files (x86) and then under
        /// ProgramW6432 on 64-bit Windows, and runs the copied script against DBName. If neither
        /// folder holds psql.exe, pgPath stays empty, Process.Start throws, and the result is
        /// false.
        /// </summary>
        private bool RestauraBanco(string DBName)
        {
            string pasta = "10";
            string PathMeusDocumentos = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            PathMeusDocumentos = PathMeusDocumentos + "\\TempZALLENIX";
            if (!Directory.Exists(PathMeusDocumentos))
            {
                Directory.CreateDirectory(PathMeusDocumentos);
            }
            PathMeusDocumentos = PathMeusDocumentos + "\\zallenix.sql";
            string PathOrigem = AppDomain.CurrentDomain.BaseDirectory + "BancoDados\\zallenix.sql";

            string path64Program = System.Environment.ExpandEnvironmentVariables("%ProgramW6432%");
            string path86Program = System.Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");
            string pgPath = "";

            if (Environment.Is64BitOperatingSystem)
            {
                if (localizarArquivo(path86Program + "\\PostgreSQL\\" + pasta + "\\bin\\"))
                {
                    pgPath = path86Program + "\\PostgreSQL\\" + pasta + "\\bin\\psql";
                }
                else
                {
                    if (localizarArquivo(path64Program + "\\PostgreSQL\\" + pasta + "\\bin\\"))
                    {
                        pgPath = path64Program + "\\PostgreSQL\\" + pasta + "\\bin\\psql";
                    }
                }
            }
            else
            {
                // On a 32-bit system the path is used without checking whether psql.exe is there.
                pgPath = path64Program + "\\PostgreSQL\\" + pasta + "\\bin\\psql";
            }
            // psql reads PGPASSWORD from its environment, and a process started here inherits this
            // process's variables.
            Environment.SetEnvironmentVariable("PGPASSWORD", "SENHA_DO_BANCO");
            // Double quotes are removed from the name so it cannot end the quoted argument; -f
            // makes psql run the script file.
            var arguments = "-U zallenix -d \"" + (DBName ?? "").Replace("\"", "") + "\" -f \"" + PathMeusDocumentos + "\"";
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = pgPath;
            startInfo.Arguments = arguments;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            try
            {
                using (var process = Process.Start(startInfo))
                {
                    // Waits with no time limit, so the background thread stays blocked until psql
                    // ends.
                    process.WaitForExit(); // Waits here for the process to exit

                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }
        /// <summary>
        /// Returns true only when the folder directly holds a file named psql.exe in any casing; a
        /// missing or unreadable folder makes GetFiles throw, and that gives false.
        /// </summary>
        private bool localizarArquivo(string Caminho)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(Caminho);
            try
            {
                foreach (FileInfo file in directoryInfo.GetFiles())
                {
                    if (file.Name.ToLower().Equals("psql.exe"))
                        return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }
        /// <summary>
        /// Runs one statement on the server named by the current StrConn; any error, a failed
        /// connection included, is ignored.
        /// </summary>
        private void ExecSQLPostGres(string SQL)
        {
            try
            {
                using (var con = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    con.Open();
                    using (var cmd = new NpgsqlCommand(SQL, con))
                    {
                        cmd.ExecuteNonQuery();
                        con.Close();
                    }
                }
            } catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks the system to open the help page; any error starting it is ignored.
        /// </summary>
        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://www.youtube.com/watch?v=P4qf99-Kt58");
            } catch(Exception) {
            }
        }

        private void CriaUsuarioSSL(string User, string Senha)
        {
            try
            {
                using (var con = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    // The password's single quotes are doubled so it stays one SQL literal.
                    con.Open();
                    // The role name is lowercased because quoted identifiers are case-sensitive in
                    // PostgreSQL. The later steps use the unquoted name zallenix, which folds to
                    // lowercase. Any error, including an existing role, is ignored so the setup
                    // can be run again.
                    using (var cmd = new NpgsqlCommand("CREATE ROLE \"" + User.ToLowerInvariant().Replace("\"", "\"\"") + "\" PASSWORD '" + Senha.Replace("'", "''") + "' SUPERUSER CREATEDB CREATEROLE INHERIT LOGIN", con))
                    {
                        cmd.ExecuteNonQuery();
                        con.Close();
                    }
                }
            } catch (Exception)
            {
                //O usuario ja existe ou algo deu errado, siga em frente
            }
        }

        /// <summary>
        /// Scans the local network through PortScannerIP for a host answering on the port, showing
        /// progress on Progres. A result equal to this machine's own address is written as
        /// "localhost", which then hides the scan button through edtIp_TextChanged.
        /// </summary>
        private async void btnBuscaIPServ_Click(object sender, RoutedEventArgs e)
        {
            CancelaBuscaIP = false;
            Porta = edtPorta.Text.Trim();

            Progres.Visibility = Visibility.Visible;
            string IpLocal = PortScannerIP.GetLocalIPAddress();
            string IP = await PortScannerIP.ScanIpNetworkAsync(Progres, Aux.StringToInt(Porta));//chama a função que procura os ips com a mesma porta.
            if (!IP.Equals(IpLocal))
                edtIp.Text = IP;                                        //defini ip encontra no textbox
            else edtIp.Text = "localhost";
            Progres.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Moves to the next last octet and probes it. From 254 it goes to 255, which is still
        /// probed; from 255 it would reach 256, so it is held at 255 and nothing is probed.
        /// </summary>
        private void ChamaTarefa()
        {
            Sufixo++;
            if (Sufixo > 255)
            {
                Sufixo = 255;
            }
            else PING(NovoIP + Sufixo.ToString());//pesquisa nova com o novo ip
        }

        /// <summary>
        /// Returns the first IPv4 address that the host-name lookup gives, in the order the lookup
        /// returns them, or an empty string when there is none.
        /// </summary>
        public string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            return "";
        }

        private void PING(string IP)
        {
            // The all-zero address is skipped without touching the progress bar.
            if (IP.Equals("0.0.0.0")) return;
            // Once a host has been found, further calls only hide the progress bar.
            if (CancelaBuscaIP)
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
                {
                    Progres.Visibility = Visibility.Hidden;
                }));
                return;
            }
            try
            {
                Task.Factory.StartNew(() =>
                {
                    string[] zIp = IP.Split('.');
                    // A last octet of 0 or above 255 resets Sufixo to 0 and no connection is
                    // tried; a non-numeric octet makes Convert.ToInt32 throw inside the task.
                    if (Convert.ToInt32(zIp[3]) > 255 || Convert.ToInt32(zIp[3]) == 0)
                    {
                        Sufixo = 0;
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
                        {
                            Progres.Value = Sufixo;
                            // Runs inside the dispatcher callback, so the forced redraw happens on
                            // the UI thread.
                            AllowUIToUpdate();
                        }));
                        var tcpClnt = new TcpClient();

                        // Connect blocks this task until the host accepts or the attempt fails; a
                        // refused or timed-out attempt throws SocketException.
                        tcpClnt.Connect(IP, Aux.StringToInt(Porta));

                        if (tcpClnt.Connected)
                        {
                            // The found address and the stop flag are set on the UI thread, so
                            // later PING calls stop probing.
                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
                            {
                                edtIp.Text = IP;
                                CancelaBuscaIP = true;
                            }));
                        }
                    }
                });
            } catch (Exception)
            {
            }
        }

        private void edtIp_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same rule as on selection: a local server needs no scan, so the button and progress
            // bar are hidden for "localhost".
            if (edtIp.Text.Trim().Equals("localhost"))
            {
                btnBuscaIPServ.Visibility = Visibility.Hidden;
                Progres.Visibility = Visibility.Hidden;
            }
            else
            {
                btnBuscaIPServ.Visibility = Visibility.Visible;
            }
        }
        private void AllowUIToUpdate()
        {
            // Pushes a nested dispatcher frame that ends when a Render-priority callback runs, so
            // queued work above that priority, such as the progress bar update, is handled first.
            // The Background-priority Invoke then waits until the queue has drained down to that
            // level. It is called from a dispatcher callback, so CurrentDispatcher is the UI
            // dispatcher.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render,
                new DispatcherOperationCallback(delegate (object parameter)
                {
                    frame.Continue = false;
                    return null;
                }), null);
            Dispatcher.PushFrame(frame);
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                                                  new Action(delegate { }));
        }
    }
}
