/*
 * Maps Telegram getUpdates replies onto classes whose snake_case property names follow Telegram's
 * field names, and reads Telegram tables from PostgreSQL through Npgsql in SelectAuxTelegram.
 * UltimoIdTelegram loads the stored unix_time pair for this machine's MAC and creates that row
 * when it is missing. UsuariosTelegram loads the registered users sorted by name, and
 * VerificaSeUsuariosExiste finds one user's id_user_falcon by chat id. Database errors are caught
 * rather than thrown, so callers receive whatever was collected, or 0. Each list is kept in a
 * field that is replaced at the start of every call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ViewModel;

namespace EvreVik.Telegram
{
    public class ClassGetUpdates
    {
        public bool ok { get; set; }
        public Result[] result { get; set; }
    }

    /// <summary>
    /// One update. Telegram fills only the field for the kind of update received, so message may
    /// be null.
    /// </summary>
    public class Result
    {
        public long update_id { get; set; }
        public Message message { get; set; }
    }

    public class Caption_Entities
    {
        /// <summary>
        /// Offset and length of the entity within the caption, counted in UTF-16 code units as in
        /// the Telegram Bot API.
        /// </summary>
        public int offset { get; set; }
        public int length { get; set; }
        public string type { get; set; }
    }

    public class Old_Chat_Member
    {
        public string status { get; set; }
        public long until_date { get; set; }
    }

    public class New_Chat_Member
    {
        public string status { get; set; }
        public long until_date { get; set; }
    }

    public class SelectAuxTelegram
    {
        ClassUpdate pSQL = new ClassUpdate();
        /// <summary>
        /// Null when the running application is not App; every read of MAC_CLIENTE sits inside a
        /// try, so that case ends in the catch.
        /// </summary>
        App app = System.Windows.Application.Current as App;
        EvreVik.Email.EnviaEmailSSL email = new EvreVik.Email.EnviaEmailSSL();
        readonly classAuxiliarTelas Aux = new classAuxiliarTelas();

        System.Collections.ObjectModel.ObservableCollection<global::ViewModel.ClassUsuariosGram> ListUserGram;
        List<telegram_contole_id> ListContidTel = new List<telegram_contole_id>();

        /// <summary>
        /// Contains no await, so it runs synchronously and returns an already completed task.
        /// </summary>
        public async Task<List<telegram_contole_id>> UltimoIdTelegram(string StrCnn)
        {
            // Declared outside the read loop, so a NULL column keeps the previous row's value:
            // rows (100, 200) then (NULL, 300) give entries (100, 200) and (100, 300).
            int unix_time = 0;
            int unix_time_cli = 0;

            ListContidTel = new List<telegram_contole_id>();

            if (SharedVariables.apps.VersaoWeb)
            {

            }

            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "Select * from telegram_contole_id where mac_maquina=@mac_maquina;";

                    using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand(SQL, Conex1))
                    {
                        // A null MAC is matched as the empty string, the same value the insert
                        // below stores.
                        Cmd1.Parameters.AddWithValue("mac_maquina", app.MAC_CLIENTE ?? "");

                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unix_time"))) unix_time = ds1.GetInt32(ds1.GetOrdinal("unix_time"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unix_time_cli"))) unix_time_cli = ds1.GetInt32(ds1.GetOrdinal("unix_time_cli"));

                                    ListContidTel.Add(new telegram_contole_id(unix_time, unix_time_cli));
                                }
                            }
                            else
                            {
                                // With no stored row the caller gets one (0, 0) entry. A row for
                                // this MAC is inserted so later calls find it, with single quotes
                                // doubled to keep the literal intact. Rows with a NULL MAC are
                                // removed at the same time.
                                ListContidTel.Add(new telegram_contole_id(0, 0));
                                pSQL.ExcSql(StrCnn, "insert into telegram_contole_id (mac_maquina) values ('" + (app.MAC_CLIENTE ?? "").Replace("'", "''") + "'); delete from telegram_contole_id where mac_maquina is null;");
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Errors recognised by MessagemErrosPostgres are dropped silently; any other
                    // error is emailed and printed. In both cases the list holds only the entries
                    // added before the failure.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectAuxTelegram - UltimoIdTelegram()", ex.ToString());
                        Console.WriteLine(ex);
                    }
                }
            }

            return ListContidTel;
        }

        public async Task<System.Collections.ObjectModel.ObservableCollection<global::ViewModel.ClassUsuariosGram>> UsuariosTelegram(string StrCnn)
        {
            // id_user_falcon falls back to 0 when NULL, but id, chat_id and nome_usuario are read
            // without null checks. A NULL in any of them throws, and the caller gets the users
            // read up to that row.
            ListUserGram = new System.Collections.ObjectModel.ObservableCollection<global::ViewModel.ClassUsuariosGram>();

            if (SharedVariables.apps.VersaoWeb)
            {

            }

            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "Select * from usuarios_telegram order by nome_usuario;";

                    using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand(SQL, Conex1))
                    {
                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int id_user_falcon = 0;
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_user_falcon"))) id_user_falcon = ds1.GetInt32(ds1.GetOrdinal("id_user_falcon"));

                                    ListUserGram.Add(new global::ViewModel.ClassUsuariosGram(ds1.GetInt32(ds1.GetOrdinal("id")), id_user_falcon, ds1.GetInt64(ds1.GetOrdinal("chat_id")), ds1.GetString(ds1.GetOrdinal("nome_usuario"))));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectAuxTelegram - UsuariosTelegram()", ex.ToString());
                        Console.WriteLine(ex);
                    }
                }
            }

            return ListUserGram;
        }

        /// <summary>
        /// Returns the id_user_falcon of the first row with this chat_id. It also returns 0 when no
        /// row matches, when the column is NULL or when the query fails, so 0 does not show which
        /// case happened.
        /// </summary>
        public int VerificaSeUsuariosExiste(string StrCnn, long chat_id)
        {
            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "select id_user_falcon from usuarios_telegram where chat_id=@chat_id;";

                    using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("chat_id", chat_id);

                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int id_user_falcon = 0;
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_user_falcon"))) id_user_falcon = ds1.GetInt32(ds1.GetOrdinal("id_user_falcon"));

                                    return id_user_falcon;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        // Unlike the two methods above, failures here are only printed and never
                        // emailed.
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            return 0;
        }



    }

    /// <summary>
    /// Holds the unix_time and unix_time_cli pair read for one machine, passed to the constructor
    /// in that order.
    /// </summary>
    public class telegram_contole_id
    {
        public telegram_contole_id(int unix_time, int unix_time_cli)
        {
            this.unix_time = unix_time;
            this.unix_time_cli = unix_time_cli;
        }

        public int unix_time { get; set; }
        public int unix_time_cli { get; set; }
    }

}
