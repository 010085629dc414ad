/*
 * Reads and updates configuration rows in the PostgreSQL tables aux_zallenix and aux_ssl_mac. When
 * SharedVariables.apps.VersaoWeb is true, most calls go to the w_web client instead. Each database
 * method opens its own connection and catches its own exceptions. It emails the ones
 * Aux.MessagemErrosPostgres returns false for, then returns an empty collection, false or an empty
 * string instead of throwing. VerificaMAC reads the C: volume serial number, looks it up through
 * BuscaMac, registers it when unknown and looks it up again. ListaVersao and BuscaMac both
 * overwrite the shared ListVersao property.
 */
using Npgsql;
using System;
using System.Data;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading.Tasks;

namespace ViewModel
{
    public class ClassControles
    {
        /// <summary>
        /// ListaVersao resets this to a new collection at its start, and BuscaMac resets it before
        /// its query. So a MAC lookup after ListaVersao leaves this property empty.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ClassVersao> ListVersao { get; set; }
        Criptografia crp = new Criptografia();
        ClassUpdate Update = new ClassUpdate();
        ViewModel.Email.EnviaEmailSSL email = new ViewModel.Email.EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// ListaVersao, BuscaMac, VerificaMAC and AtualizaNumeroLicencas use this client in place
        /// of the database whenever SharedVariables.apps.VersaoWeb is true. VerificaFormatoDaData
        /// does not consult it.
        /// </summary>
        ViewModel.ClassWebServiceRestFull.classWebConfigGerais w_web = new ViewModel.ClassWebServiceRestFull.classWebConfigGerais();

        /// <summary>
        /// Returns the rows of aux_zallenix with id '1'. On a database error it returns an empty
        /// collection instead of throwing, so an empty result can mean either no row or a failure.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<ClassVersao>> ListaVersao(string StrCnn)
        {
            // Reset before either branch, so when the connection or query fails the database path
            // returns an empty collection, not rows from an earlier call.
            ListVersao = new System.Collections.ObjectModel.ObservableCollection<ClassVersao>();
            // In web mode the result comes wholly from w_web and StrCnn is ignored.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListVersao = await w_web.ListaVersao();
                return ListVersao;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    // Opening inside the try means a bad connection string or an unreachable
                    // server lands in the catch below and yields the empty collection.
                    Conex1.Open();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT * from aux_zallenix where id = '1'", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // These defaults are kept when a column is NULL or when
                                    // reading it throws: tipo_versao "F", verif_ssl_net 0,
                                    // dias_backup 15, ultimo_backup DateTime.MinValue, faz_backup
                                    // true, and comprado and versao_ibpt empty.
                                    DateTime ultimo_backup = new DateTime();
                                    int verif_ssl_net = 0;
                                    int dias_backup = 15;
                                    string tipo_versao = "F";
                                    string comprado = "";
                                    string versao_ibpt = "";
                                    bool faz_backup = true;

                                    // All optional reads share one try with an empty catch, so the
                                    // first failing read stops the rest. For example, if
                                    // dias_backup is missing and GetOrdinal throws, then
                                    // ultimo_backup, faz_backup, comprado and versao_ibpt keep
                                    // their defaults, while tipo_versao and verif_ssl_net keep the
                                    // values already read.
                                    try
                                    {
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_versao"))) tipo_versao = ds1.GetString(ds1.GetOrdinal("tipo_versao"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("verif_ssl_net"))) verif_ssl_net = ds1.GetInt32(ds1.GetOrdinal("verif_ssl_net"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dias_backup"))) dias_backup = ds1.GetInt32(ds1.GetOrdinal("dias_backup"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("ultimo_backup"))) ultimo_backup = ds1.GetDateTime(ds1.GetOrdinal("ultimo_backup"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("faz_backup"))) faz_backup = ds1.GetBoolean(ds1.GetOrdinal("faz_backup"));
                                        // comprado is probed with HasColumn rather than
                                        // GetOrdinal. When it is absent, the column is added
                                        // through Update.ExcSql on SharedVariables.apps.StrConn
                                        // (not StrCnn) while this reader is still open. This row
                                        // then keeps comprado empty, and only later calls can read
                                        // it.
                                        if (HasColumn(ds1, "comprado"))
                                        {
                                            if (!ds1.IsDBNull(ds1.GetOrdinal("comprado"))) comprado = ds1.GetString(ds1.GetOrdinal("comprado"));
                                        }
                                        else
                                        {
                                            await Update.ExcSql(SharedVariables.apps.StrConn, "ALTER TABLE public.aux_zallenix ADD COLUMN comprado VARCHAR(100);");
                                        }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("versao_ibpt"))) versao_ibpt = ds1.GetString(ds1.GetOrdinal("versao_ibpt"));
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    // The core columns are read outside the inner try. A NULL or
                                    // missing id, versao_app, qtd_maq, versao_banco or
                                    // data_ultima_modificacao throws to the outer catch, and the
                                    // method then returns only the rows added before that one.
                                    ListVersao.Add(new ClassVersao(ds1.GetInt16(ds1.GetOrdinal("id")), ds1.GetString(ds1.GetOrdinal("versao_app")), ds1.GetInt16(ds1.GetOrdinal("qtd_maq")),
                                                                   ds1.GetInt16(ds1.GetOrdinal("versao_banco")), ds1.GetDateTime(ds1.GetOrdinal("data_ultima_modificacao")),
                                                                   tipo_versao, verif_ssl_net, dias_backup, ultimo_backup, faz_backup, comprado, versao_ibpt));
                                }
                            }
                        }
                        return ListVersao;
                    }
                }
                catch (Exception ex)
                {
                    // Whether or not the error is emailed, execution falls through to return the
                    // collection as it stands.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectCongGeraisLogo - ListaVersao()", ex.ToString());
                    }
                }
            }
            return ListVersao;
        }

        /// <summary>
        /// Case-insensitive linear scan of the current row's column names; for example "Comprado"
        /// matches a column named comprado. Returns false when FieldCount is 0.
        /// </summary>
        private bool HasColumn(IDataRecord dr, string columnName)
        {
            for (int c = 0; c < dr.FieldCount; c++)
            {
                if (dr.GetName(c).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The machine identifier is the upper-cased volume serial number of drive C, read through
        /// WMI. Returns true when that identifier is already registered or equals either fixed
        /// value in SharedVariables.apps. Otherwise it registers the identifier and returns the
        /// result of a second lookup. WMI exceptions are not caught here and reach the caller.
        /// </summary>
        public async Task<Boolean> VerificaMAC(string StrCnn)
        {
            string drive = "C";

            // Get the volume information for the local C drive.
            ManagementObject dsk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + drive + @":""");
            dsk.Get();
            // Get the volume serial number.
            string Mac = dsk["VolumeSerialNumber"].ToString().ToUpper();

            // Looking up first means an identifier that is already registered returns without
            // being inserted again.
            if (await BuscaMac(StrCnn, Mac))
            {
                return true;
            }

            // These two fixed values are accepted without ever being written to aux_ssl_mac.
            if (SharedVariables.apps.MAC_Beldaren.Equals(Mac) || SharedVariables.apps.MAC_SYSALOR.Equals(Mac))
                return true;

            // In web mode the result of InsertMac is not checked; the final BuscaMac call decides
            // the return value.
            if (SharedVariables.apps.VersaoWeb)
            {
                //Se não existe, cadastrar no banco e enviar para o cliente
                await w_web.InsertMac(Mac);
            }
            else
            {
                try
                {
                    using (NpgsqlConnection Conex = new NpgsqlConnection(StrCnn))
                    {
                        Conex.Open();
                        string INSERT = "insert into aux_ssl_mac (mac) values (@mac);";
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex))
                        {
                            pgCom.Parameters.AddWithValue("@mac", Mac);
                            pgCom.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectCongGeraisLogo - VerificaMAC()", ex.ToString());
                    }
                    // An insert failure returns false straight away and skips the second lookup.
                    return false;
                }
            }

            // After a successful insert, the method returns true only if this lookup finds the row
            // with an id above 0.
            Boolean Result = await BuscaMac(StrCnn, Mac);
            return Result;
        }

        /// <summary>
        /// Returns true as soon as a row whose mac equals the given value has an id above 0, read
        /// as a 16-bit integer. It returns false when there is no row, when only ids of 0 or below
        /// match, or on any database error. In web mode the answer comes from w_web.BuscaMac
        /// instead.
        /// </summary>
        private async Task<Boolean> BuscaMac(string StrCnn, string Mac)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await w_web.BuscaMac(Mac);
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // Side effect: clears the shared ListVersao even though this query never fills
                    // it.
                    ListVersao = new System.Collections.ObjectModel.ObservableCollection<ClassVersao>();
                    string SQL = "SELECT id from aux_ssl_mac where mac = @mac";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("@mac", Mac);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Ids of 0 or below are skipped, so a table holding only id 0
                                    // for this value still yields false.
                                    if (ds1.GetInt16(ds1.GetOrdinal("id")) > 0)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectCongGeraisLogo - BuscaMac()", ex.ToString());
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Web mode sends the count to w_web.UpdateLicenca as a string and returns its result. In
        /// database mode, an exception from ExecuteNonQuery is only written to the console before
        /// returning false. A failure to open the connection is reported through
        /// MessagemErrosPostgres and email instead. The database path uses
        /// SharedVariables.apps.StrConn, not a passed connection string.
        /// </summary>
        public async Task<Boolean> AtualizaNumeroLicencas(int numLicencas)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await w_web.UpdateLicenca(numLicencas.ToString());
            }
            else
            {
                using (var Conex = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    try
                    {
                        Conex.Open();
                        // No WHERE clause, so every row of aux_zallenix receives the new count.
                        string UPDATE = "update aux_zallenix set qtd_maq = @qtd_maq";
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex))
                        {
                            pgCom.Parameters.AddWithValue("@qtd_maq", numLicencas);
                            try
                            {
                                pgCom.ExecuteNonQuery();
                                return true;
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                                return false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            email.EnviaErro("SelectCongGeraisLogo - AtualizaNumeroLicencas()", ex.ToString());
                        }
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the server's DateStyle setting text from SHOW datestyle, such as "ISO, DMY". It
        /// returns an empty string when no row comes back or any error occurs. It queries the
        /// database even when VersaoWeb is true.
        /// </summary>
        public string VerificaFormatoDaData()
        {
            using (var Conex = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex.Open();
                    string SQL = "show datestyle;";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(SQL, Conex))
                    {
                        using (NpgsqlDataReader Reader = pgCom.ExecuteReader(CommandBehavior.Default))
                        {
                            if (Reader.HasRows)
                            {
                                while (Reader.Read())
                                {
                                    // Returns from the first row, so the loop never runs a second
                                    // time.
                                    return Reader.GetString(Reader.GetOrdinal("DateStyle"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectCongGeraisLogo - VerificaFormatoDaData()", ex.ToString());
                    }
                }
            }
            return "";
        }
    }


}
