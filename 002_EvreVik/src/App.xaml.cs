/*
 * Sets up the WPF application object that the windows reach through Application.Current to share
 * state: the client company list, product and customer collections, PDV screen permissions and
 * Telegram flow tracking. The constructor hooks process-wide unhandled exceptions and writes each
 * one to the log_erros table over Npgsql. At startup it keeps any command-line argument that marks
 * PDV mode. Two boolean properties raise their own change events when they are flipped.
 */
using Npgsql;
using Selects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para App.xaml
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Filled by the CNPJ lookup dialog; it is null until a lookup has run, and an empty list
        /// means nothing was found.
        /// </summary>
        public List<Empresa> EmpresaCliente;
        public ObservableCollection<classProduto> Produto;
        public ObservableCollection<ViewModel.classListClifor> Clifor;

        public List<PDV_Telas.ClassesAux.ClassAuxTrocaMerc> ListAuxTrocaMerc;

        public ObservableCollection<PermissaoTelas> uPermissaoPDV { get; set; }

        public event PropertyChangedEventHandler ChangedNotificarPostGres;
        public event PropertyChangedEventHandler ChangedNotificaAtualizacaoTeleGram;
        /// <summary>
        /// Set in Application_Startup; it stays null when no argument contains PDV.
        /// </summary>
        public string myParamentro;
        private bool myNotificarPostGres;
        private bool myNotificaAtualizacaoTelegram;

        /// <summary>
        /// Raises ChangedNotificarPostGres only when the value really changes, so setting true
        /// twice notifies once; subscribers read the new value back from this property.
        /// </summary>
        public bool Notificar
        {
            get { return myNotificarPostGres; }
            set
            {
                if (!value.Equals(myNotificarPostGres))
                {
                    myNotificarPostGres = value;
                    var handler = ChangedNotificarPostGres;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs("Notificar"));
                    }
                }
            }
        }

        public bool NotificaAtualizacaoTeleGram
        {
            get { return myNotificaAtualizacaoTelegram; }
            set
            {
                if (!value.Equals(myNotificaAtualizacaoTelegram))
                {
                    myNotificaAtualizacaoTelegram = value;
                    var handler = ChangedNotificaAtualizacaoTeleGram;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs("Notificar"));
                    }
                }
            }
        }

        public List<Telegram.ClassControleFluxo> OndeEstou = new List<Telegram.ClassControleFluxo>();

        /// <summary>
        /// Copied from SharedVariables when the App object is built, because field initializers run
        /// before the constructor body; later changes to the shared value are not seen here.
        /// </summary>
        public string SqliteConx = SharedVariables.apps.SqliteConx;
        public string TokenDropBox = "YOUR_DROPBOX_TOKEN";

        public string MAC_SYSALOR = "";
        public string MAC_CLIENTE = "";
        public string SenhaSSLAdmin = "ADMIN_PASSWORD_PLACEHOLDER";

        public string Trello = "https://erp-updates.example/whatsnew.html";

        public App()
        {
            var currentDomain = AppDomain.CurrentDomain;
            // Registered in the constructor, so exceptions thrown during startup are caught as
            // well.
            currentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Detecta se tem "PDV" nos parametros vindo do vbs(shortcut).
            foreach (string s in e.Args)
            {
                // Matching ignores case and works by substring, so both pdv and PDV01 count; if
                // several arguments match, the last one wins.
                if (s.ToUpper().Contains("PDV"))
                {
                    myParamentro = s;
                }
            }
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Any failure while logging, such as an unreachable database, is swallowed so that the
            // handler itself cannot throw.
            try
            {
                Exception ex = (Exception) e.ExceptionObject;
                Console.WriteLine(ex.ToString());
                string ERRO;
                // Keeps at most the first 2000 characters of the exception text; for example, a
                // 3500-character trace is stored as its first 2000.
                if (ex.ToString().Length > 2000)
                    ERRO = ex.ToString().Substring(0, 2000);
                else
                    ERRO = ex.ToString();

                using (var conn = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    conn.Open();
                    using (var cmd = new NpgsqlCommand("insert into log_erros (funcao, erro) values (@funcao, @erro);", conn))
                    {
                        cmd.Parameters.AddWithValue("funcao", "Fechou inesperadamente");
                        cmd.Parameters.AddWithValue("erro", ERRO);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

    }
}
