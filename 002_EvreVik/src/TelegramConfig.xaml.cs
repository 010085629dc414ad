/*
 * Links Telegram chats to system user accounts by polling the Telegram Bot API once per second
 * while this WPF window is open. On opening, it loads the last processed message time from the
 * database, makes a pairing code of up to five digits, shows it in the instructions, and fills the
 * grid of linked users. Each timer tick fetches the pending updates and skips messages older than
 * the stored time. For unlinked chats it steps through a per-chat flow held in OndeEstou: pairing
 * code, then user name, then password, after which it inserts into usuarios_telegram and closes
 * the window. For already linked chats it only selects their row in the grid.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para TelegramConfig.xaml
    /// </summary>
    public partial class TelegramConfig : Window
    {
        App app = Application.Current as App;
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Replaced in the constructor, then unsubscribed and stopped in Window_Closing so no tick
        /// runs after the window closes.
        /// </summary>
        System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        Telegram.SelectAuxTelegram sUser = new Telegram.SelectAuxTelegram();
        Selects.SelectSenha sUserFalcon = new Selects.SelectSenha();
        global::ViewModel.ClassUpdate SQL = new global::ViewModel.ClassUpdate();
        /// <summary>
        /// One ClassControleFluxo per chat being paired, and it lives only as long as this window.
        /// Its onde_estou string moves from "NomeUser" to "SenhaUser" and, on success, to "".
        /// </summary>
        private List<Telegram.ClassControleFluxo> OndeEstou = new List<Telegram.ClassControleFluxo>();

        private string ValorRandom = "";
        /// <summary>
        /// The user name and password are held in single fields shared by all chats, so they keep
        /// whatever the last chat to answer sent.
        /// </summary>
        private string NomeUsuarioFalcon = "";
        private string SenhaFalcon = "";

        /// <summary>
        /// Copied once in GetUltimoID and written back to telegram_contole_id whenever a chat sends
        /// the pairing code.
        /// </summary>
        private int unix_time_cli = 0;

        public TelegramConfig()
        {
            InitializeComponent();

            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            // Hours, minutes, seconds: the API is polled every second.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();

            // Neither async void call is awaited, so both keep running after the constructor
            // returns and the timer is already started.
            GetUltimoID();
            GeraNovaMessagem();

            // Sets TLS 1.2 for the whole process, which HTTPS calls to api.telegram.org then use.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
        }

        private async void GeraNovaMessagem()
        {
            byte[] bytes = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);

            // Masking with int.MaxValue clears the sign bit so the number is never negative. For
            // example, 1234567890 is cut to "12345", while a small value such as 42 stays "42".
            ValorRandom = (BitConverter.ToInt32(bytes, 0) & int.MaxValue).ToString();
            if (ValorRandom.Length > 5)
                ValorRandom = ValorRandom.Substring(0, 5);

            // The grid source is also walked on each tick to find the row for a chat that is
            // already linked.
            GridUsuarios.ItemsSource = await sUser.UsuariosTelegram(SharedVariables.apps.StrConn);

            txtEsplicacao.Text = "Para usar as integração do Falcon com o Telegram, pesquise por @PrinoMex na lista de contatos do Telegram. " +
                                 "Em seguida selecione e envie o código " + ValorRandom + " para o Bot PrinoMex.";
        }

        private async void GetUltimoID()
        {
            // If several control rows come back, the loop leaves the last row's values in the
            // shared state. An empty list leaves the shared values unchanged.
            List<Telegram.telegram_contole_id> lista = await sUser.UltimoIdTelegram(SharedVariables.apps.StrConn);

            foreach (Telegram.telegram_contole_id c in lista)
            {
                SharedVariables.apps.ultimo_unix_time = c.unix_time;
                SharedVariables.apps.ultimo_unix_time_cli = c.unix_time_cli;
            }

            unix_time_cli = SharedVariables.apps.ultimo_unix_time_cli;
        }

        private async void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                Telegram.ClassGetUpdates root;
                using (var client = new HttpClient())
                {
                    // getUpdates is called without an offset, so already seen updates can come
                    // back. The date check below is what stops them being handled again.
                    string urlString = "https://api.telegram.org/bot" + SharedVariables.apps.TelegramFalconToken + "/getUpdates";
                    string StringJson = "";

                    var response = await client.GetAsync(urlString);

                    StringJson = await response.Content.ReadAsStringAsync();
                    // Tabs and line breaks are stripped before deserializing. Any network or parse
                    // error ends up in the empty catch at the end, and the next tick simply tries
                    // again.
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim();

                    root = JsonConvert.DeserializeObject<Telegram.ClassGetUpdates>(StringJson);
                }

                bool AchouUser = false;
                // When the API reports ok as false, the tick does nothing.
                if (root.ok)
                {
                    foreach (Telegram.Result c in root.result)
                    {
                        if (c.message != null)
                        {
                            // SetaUpdateId stores a handled message's date plus one. A message
                            // dated 1000 sets the threshold to 1001, so on the next tick that
                            // message fails this check and is skipped.
                            if (c.message.date < SharedVariables.apps.ultimo_unix_time_cli)
                                continue;
                        
                            if (c.message != null && c.message.text != null)
                            {
                                // Only text messages without a photo take part in pairing or row
                                // selection.
                                if (c.message.photo == null)
                                {
                                    AchouUser = true;
                                    // A result of 0 means the chat is not yet in
                                    // usuarios_telegram, so the pairing flow runs. Any other value
                                    // goes to the grid selection branch.
                                    if (sUser.VerificaSeUsuariosExiste(SharedVariables.apps.StrConn, c.message.chat.id) == 0)
                                    {
                                        if (OndeEstou == null || OndeEstou.Count == 0)
                                        {
                                            // Contains is used, so the code also matches when it
                                            // sits inside longer text.
                                            if (c.message.text.Contains(ValorRandom.ToString()))
                                            {
                                                SetaUpdateId(c.message.date);
                                                // The chat enters the flow at the "NomeUser" step,
                                                // waiting for its user name.
                                                OndeEstou.Add(new Telegram.ClassControleFluxo("0", 0, c.message.chat.id, "NomeUser", ""));

                                                await SQL.ExcSql(SharedVariables.apps.StrConn, "update telegram_contole_id set unix_time_cli='" + unix_time_cli.ToString() + "';");
                                                SendMessage(c.message.chat.id, "Informe o nome do seu usuário no sistema", "Normal");
                                            }
                                        }
                                        else
                                        {
                                            // Counts flow entries for this chat. With none, the
                                            // chat must first send the code, just as in the
                                            // empty-list branch above.
                                            int ID = OndeEstou.Where(x => x.usuario_id == c.message.chat.id).Count();
                                            if (ID == 0)
                                            {
                                                if (c.message.text.Contains(ValorRandom.ToString()))
                                                {
                                                    SetaUpdateId(c.message.date);
                                                    OndeEstou.Add(new Telegram.ClassControleFluxo("0", 0, c.message.chat.id, "NomeUser", ""));

                                                    await SQL.ExcSql(SharedVariables.apps.StrConn, "update telegram_contole_id set unix_time_cli='" + unix_time_cli.ToString() + "';");
                                                    SendMessage(c.message.chat.id, "Informe o nome do seu usuário no sistema", "Normal");
                                                }
                                            }
                                            else
                                            {
                                                // Normally there is one entry per chat, since an
                                                // entry is only added when the count for that chat
                                                // is zero.
                                                foreach (Telegram.ClassControleFluxo u in OndeEstou.Where(x => x.usuario_id == c.message.chat.id))
                                                {
                                                    // Every message from a chat in the flow moves the
                                                    // time threshold forward, so each answer is handled
                                                    // once.
                                                    SetaUpdateId(c.message.date);

                                                    if (u.onde_estou.Equals("NomeUser"))
                                                    {
                                                        if (c.message.text != null)
                                                        {
                                                            u.onde_estou = "SenhaUser";
                                                            // The user name is trimmed and upper-cased before
                                                            // the database lookup.
                                                            NomeUsuarioFalcon = c.message.text.Trim().ToUpper();

                                                            SendMessage(c.message.chat.id, "Informe a senha que você utiliza no sistema", "Normal");
                                                        }
                                                    }
                                                    else if (u.onde_estou.Equals("SenhaUser"))
                                                    {
                                                        if (c.message.text != null)
                                                        {
                                                            u.onde_estou = "SenhaUser";
                                                            SenhaFalcon = c.message.text.Trim();

                                                            // The password is hashed with sUserFalcon.MD5 and
                                                            // looked up together with the user name. The call
                                                            // fills sUserFalcon.ListUsuarioSenha.
                                                            await sUserFalcon.ListaUsuarioSenha(SharedVariables.apps.StrConn, sUserFalcon.MD5(SenhaFalcon), NomeUsuarioFalcon);

                                                            // No match sends the chat back to the user name
                                                            // step. It does not need to send the pairing code
                                                            // again.
                                                            if (sUserFalcon.ListUsuarioSenha.Count == 0)
                                                            {
                                                                u.onde_estou = "NomeUser";
                                                                SendMessage(c.message.chat.id, "A senha ou o usuários está incorreta!\r\n" +
                                                                            "Informe o nome do seu usuário no sistema", "Normal");
                                                            }
                                                            else
                                                            {
                                                                foreach (global::ViewModel.classUsuarioSenha c1 in sUserFalcon.ListUsuarioSenha)
                                                                {
                                                                    // One row is inserted per matching account. The
                                                                    // chat's first name falls back to an empty string
                                                                    // when it is null, and its apostrophes are doubled
                                                                    // for the SQL literal.
                                                                    await SQL.ExcSql(SharedVariables.apps.StrConn, "insert into usuarios_telegram (chat_id, id_user_falcon, nome_usuario) values " +
                                                                                     "('" + c.message.chat.id.ToString() + "','" + c1.id.ToString() + "','" + (c.message.chat.first_name ?? "").Replace("'", "''") + "');");
                                                                }

                                                                // The empty state keeps the entry in OndeEstou but
                                                                // matches neither step.
                                                                u.onde_estou = "";
                                                                // Deletes the message being handled, which is the
                                                                // one holding the password.
                                                                DeletarMenssagemLida(c.message.message_id, c.message.chat.id);
                                                                SendMessage(c.message.chat.id, "Você foi adicionado ao Bot PrinoMex. Seja bem vindo!", "Normal");
                                                                MessageBox.Show("Seu usuário foi criado!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);

                                                                Telegram.ClassGetMessageCliente Send = new Telegram.ClassGetMessageCliente();
                                                                Send.EnviaTelaInical(c.message.chat.id);
                                                                // Closing fires Window_Closing, which stops the
                                                                // polling.
                                                                this.Close();
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        AchouUser = true;
                                        SetaUpdateId(c.message.date);

                                        // Assumes every item in ItemsSource is a
                                        // ClassUsuariosGram. Each row whose chat_id matches this
                                        // chat is selected and scrolled into view.
                                        foreach (global::ViewModel.ClassUsuariosGram drv in GridUsuarios.ItemsSource)
                                        {
                                            if (c.message != null && drv.chat_id == c.message.chat.id)
                                            {
                                                GridUsuarios.SelectedItem = drv;
                                                GridUsuarios.ScrollIntoView(drv);
                                                GridUsuarios.Focus();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Sets the shared threshold to the message time plus one and saves it. ExcSql is not
        /// awaited, so the write finishes later and any failure is not seen here.
        /// </summary>
        private void SetaUpdateId(int unix_time)
        {
            SharedVariables.apps.ultimo_unix_time_cli = unix_time + 1;
            SQL.ExcSql(SharedVariables.apps.StrConn, "update telegram_contole_id set unix_time_cli='" + SharedVariables.apps.ultimo_unix_time_cli.ToString() + "';");
        }

        /// <summary>
        /// Calls the Bot API's deleteMessage. The response is read and thrown away, and exceptions
        /// are only written to the console.
        /// </summary>
        public async void DeletarMenssagemLida(long message_id, long chat_id)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    string uri = string.Format("https://api.telegram.org/bot{0}/deleteMessage?chat_id={1}&message_id={2}", SharedVariables.apps.TelegramFalconToken, chat_id, message_id);

                    var response = await client.GetAsync(uri);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// "HTML" and "Markdown" add a parse_mode parameter. Any other modo, including the default
        /// "Normal", sends plain text. The reply is read and discarded.
        /// </summary>
        public async void SendMessage(long chat_id, string msg, string modo = "Normal")
        {
            try
            {
                using (var client = new HttpClient())
                {
                    string newModo = "";
                    if (modo.Equals("HTML"))
                        newModo = "&parse_mode=HTML";

                    if (modo.Equals("Markdown"))
                        newModo = "&parse_mode=Markdown";

                    var response = await client.GetAsync(string.Format("https://api.telegram.org/bot{0}/sendmessage?chat_id={1}{2}&text={3}", SharedVariables.apps.TelegramFalconToken, chat_id, newModo, msg));
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        private void GridUsuarios_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Mouse-wheel handling is handed to the shared ViewModel.mouse helper.
            global::ViewModel.mouse.PreviewMouseWheel(GridUsuarios, e);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unsubscribing before stopping means a tick already queued cannot call
            // dispatcherTimer_Tick again.
            dispatcherTimer.Tick -= dispatcherTimer_Tick;
            dispatcherTimer.Stop();
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        }

        private void GridUsuarios_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private async void ExcluirUser_Click(object sender, RoutedEventArgs e)
        {
            var item = GridUsuarios.SelectedItem as global::ViewModel.ClassUsuariosGram;
            // With no selected row, nothing is asked or deleted.
            if (item == null) return;

            MessageBoxResult result = MessageBox.Show("Deseja realmente excluir esse usuário?", "SSL Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    // The grid is reloaded from the database only when ExcSql reports success.
                    // Otherwise the deleted row would still show until the next load.
                    if (await SQL.ExcSql(SharedVariables.apps.StrConn, "delete from usuarios_telegram where id='" + item.id.ToString() + "';"))
                    {
                        GridUsuarios.ItemsSource = await sUser.UsuariosTelegram(SharedVariables.apps.StrConn);
                    }
                    break;
            }
        }
    }
}
