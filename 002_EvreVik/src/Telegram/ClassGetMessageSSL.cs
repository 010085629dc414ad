using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Windows;
using ViewModel;

namespace EvreVik.Telegram
{
    /// <summary>
    /// Polls the maker's notice bot (token apps.TelegramSSLToken) and shows each notice newer than
    /// the last one this machine has shown. The time of the last notice shown is kept in
    /// apps.ultimo_unix_time and in this machine's telegram_contole_id row, so a restart does not
    /// show it again. Without a token nothing is asked.
    /// </summary>
    public class ClassGetMessageSSL
    {
        App app = Application.Current as App;
        Email.EnviaEmailSSL e_email = new Email.EnviaEmailSSL();

        private bool Buscando = false;

        public async void GetMessage(int update_id)
        {
            string offset = "";
            if (update_id > 0) offset = string.Format("?offset={0}", update_id);
            if (string.IsNullOrEmpty(SharedVariables.apps.TelegramSSLToken)) return;
            // A notice box left open keeps the timer ticking; one poll at a time.
            if (Buscando) return;
            Buscando = true;
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                ClassGetUpdates root;
                using (var client = new HttpClient())
                {
                    var uri = "https://api.telegram.org/bot" + SharedVariables.apps.TelegramSSLToken + "/getUpdates" + offset;
                    var response = await client.GetAsync(uri);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    root = JsonConvert.DeserializeObject<ClassGetUpdates>(StringJson);
                }
                if (root == null || !root.ok || root.result == null) return;

                foreach (var c in root.result)
                {
                    if (c.message == null || string.IsNullOrEmpty(c.message.text)) continue;
                    if (c.message.date <= SharedVariables.apps.ultimo_unix_time) continue;

                    SetaUnixTime(c.message.date);
                    MessageBox.Show(c.message.text, "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Without internet or with Telegram unreachable the next tick tries again.
                if (ex is HttpRequestException) return;
                e_email.EnviaErro("ClassGetMessageSSL GetMessage()", ex.ToString());
            }
            finally
            {
                Buscando = false;
            }
        }

        private async void SetaUnixTime(int unix_time)
        {
            SharedVariables.apps.ultimo_unix_time = unix_time;
            try
            {
                using (Npgsql.NpgsqlConnection Conex = new Npgsql.NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    await Conex.OpenAsync();
                    using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand("update telegram_contole_id set unix_time=@unix_time where mac_maquina=@mac_maquina;", Conex))
                    {
                        pgCom.Parameters.AddWithValue("unix_time", unix_time);
                        pgCom.Parameters.AddWithValue("mac_maquina", app.MAC_CLIENTE ?? "");
                        await pgCom.ExecuteNonQueryAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                e_email.EnviaErro("ClassGetMessageSSL SetaUnixTime()", ex.ToString());
            }
        }
    }
}
