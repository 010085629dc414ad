/*
 * Gathers start-up control data: the version and licence row of aux_zallenix, whether this
 * machine's C: volume serial number is registered in aux_ssl_mac, the licence count and the
 * server's DateStyle. Every public method except VerificaFormatoDaData first checks
 * SharedVariables.apps.VersaoWeb. When it is set, the method hands the work to the shared w_web
 * service object instead of opening a PostgreSQL connection. VerificaMAC calls BuscaMac before and
 * after registering, so a serial is accepted only when a lookup finds it or it matches a fixed
 * value. Database errors are caught inside each method, so callers get a default result rather
 * than an exception.
 */
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    /// <summary>
    /// Reads the version and licence row from aux_zallenix, registers this machine in aux_ssl_mac,
    /// updates the licence count and reads the server date style.
    /// </summary>
    public class Controles
    {
        /// <summary>
        /// Holds the list built by the last ListaVersao call and is the value that method returns.
        /// </summary>
        public ObservableCollection<global::ViewModel.ClassVersao> ListVersao { get; set; }
       
        // METODO QUE LE O CONTROLE DE VERSÃO QUE ESTÁ SALVO NO SERVIDOR
        public async Task<ObservableCollection<global::ViewModel.ClassVersao>> ListaVersao(string StrCnn)
        {
            // A new collection is made on every call. On the database path, an error or the
            // absence of a row with id 1 gives the caller an empty list, not null or earlier data.
            ListVersao = new ObservableCollection<ClassVersao>();
            if (SharedVariables.apps.VersaoWeb)
            {
                this.ListVersao = await w_web.ListaVersao();
                return ListVersao;
            }
            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // Only the row whose id is 1 is read; PostgreSQL converts the quoted literal
                    // '1' to the id column type.
                    using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand("SELECT * from aux_zallenix where id = '1'", Conex1))
                    {
                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Defaults for the optional columns are version type F,
                                    // backups every 15 days, backups on, no last backup date,
                                    // verif_ssl_net 0, and empty comprado and versao_ibpt. They
                                    // stand whenever a column is NULL or cannot be read.
                                    DateTime ultimo_backup = default(DateTime);
                                    int verif_ssl_net = 0;
                                    int dias_backup = 15;
                                    string tipo_versao = "F";
                                    string comprado = "";
                                    string versao_ibpt = "";
                                    bool faz_backup = true;
                                    // All the optional reads share one try whose catch ignores the
                                    // error, so the first missing column stops the remaining
                                    // reads. For example, if verif_ssl_net were absent, GetOrdinal
                                    // would throw there, and dias_backup, ultimo_backup,
                                    // faz_backup, comprado and versao_ibpt would keep their
                                    // defaults even if present.
                                    try
                                    {
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_versao")))
                                            tipo_versao = ds1.GetString(ds1.GetOrdinal("tipo_versao"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("verif_ssl_net")))
                                            verif_ssl_net = ds1.GetInt32(ds1.GetOrdinal("verif_ssl_net"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dias_backup")))
                                            dias_backup = ds1.GetInt32(ds1.GetOrdinal("dias_backup"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("ultimo_backup")))
                                            ultimo_backup = ds1.GetDateTime(ds1.GetOrdinal("ultimo_backup"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("faz_backup")))
                                            faz_backup = ds1.GetBoolean(ds1.GetOrdinal("faz_backup"));
                                        // comprado is probed with HasColumn rather than left to
                                        // the catch. When it is absent, it is added with ALTER
                                        // TABLE through Update.ExcSql on
                                        // SharedVariables.apps.StrConn, not on the StrCnn passed
                                        // in. The value stays empty for this call, and later calls
                                        // read the new column.
                                        if (HasColumn(ds1, "comprado"))
                                        {
                                            if (!ds1.IsDBNull(ds1.GetOrdinal("comprado")))
                                                comprado = ds1.GetString(ds1.GetOrdinal("comprado"));
                                        }
                                        else
                                        {
                                            await Update.ExcSql(SharedVariables.apps.StrConn, "ALTER TABLE public.aux_zallenix ADD COLUMN comprado VARCHAR(100);");
                                        }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("versao_ibpt")))
                                            versao_ibpt = ds1.GetString(ds1.GetOrdinal("versao_ibpt"));
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    // The required fields are read outside the inner try, so a
                                    // NULL or missing id, versao_app, qtd_maq, versao_banco or
                                    // data_ultima_modificacao goes to the outer catch and no entry
                                    // is added. id, qtd_maq and versao_banco are read as 16-bit
                                    // integers and widened to int.
                                    ListVersao.Add(new global::ViewModel.ClassVersao(
                                        Convert.ToInt32(ds1.GetInt16(ds1.GetOrdinal("id"))),
                                        ds1.GetString(ds1.GetOrdinal("versao_app")),
                                        Convert.ToInt32(ds1.GetInt16(ds1.GetOrdinal("qtd_maq"))),
                                        Convert.ToInt32(ds1.GetInt16(ds1.GetOrdinal("versao_banco"))),
                                        ds1.GetDateTime(ds1.GetOrdinal("data_ultima_modificacao")),
                                        tipo_versao,
                                        verif_ssl_net,
                                        dias_backup,
                                        ultimo_backup,
                                        faz_backup,
                                        comprado,
                                        versao_ibpt));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // When Aux.MessagemErrosPostgres returns true for the exception text, nothing
                    // more is done. Otherwise the full text goes to email.EnviaErro with a label
                    // naming the method, and the same pattern repeats in the other catches.
                    if (Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                    }
                    else
                    {
                        email.EnviaErro("SelectCongGeraisLogo - ListaVersao()", ex.ToString());
                    }
                }
            }
            return ListVersao;
        }

        /// <summary>
        /// Compares each field name of the current record, case-insensitively and
        /// culture-invariantly, so Comprado matches comprado. Returns false when nothing matches,
        /// including for a record with zero fields.
        /// </summary>
        private bool HasColumn(System.Data.IDataRecord dr, string columnName)
        {
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (dr.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if the serial is already registered or equals one of the two fixed values.
        /// Otherwise it inserts the serial and returns the result of a second lookup. A failed
        /// insert on the database path returns false without that second lookup.
        /// </summary>
        public async Task<bool> VerificaMAC(string StrCnn)
        {
            string drive = "C";
            // WMI lookup of logical disk C:. The value handled as Mac is this volume's serial
            // number, upper-cased before it is stored or compared.
            System.Management.ManagementObject dsk = new System.Management.ManagementObject(@"win32_logicaldisk.deviceid=""" + drive + @":""");
            dsk.Get();

            string Mac = dsk["VolumeSerialNumber"].ToString().ToUpper();

            if (await BuscaMac(StrCnn, Mac))
            {
                return true;
            }


            // The two fixed values are checked only after the lookup misses, and a match returns
            // true without inserting a row.
            if (SharedVariables.apps.MAC_Beldaren.Equals(Mac) || app.MAC_SYSALOR.Equals(Mac))
                return true;

            if (SharedVariables.apps.VersaoWeb)
            {
                // The result of the web insert is not inspected; the BuscaMac call that follows
                // decides the outcome.
                await w_web.InsertMac(Mac);
            } else
            {
                try
                {
                    using (Npgsql.NpgsqlConnection Conex = new Npgsql.NpgsqlConnection(StrCnn))
                    {
                        Conex.Open();
                        string INSERT = "insert into aux_ssl_mac " +
                                        "(mac) " +
                                        "values " +
                                        "(@mac);";
                        using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(INSERT, Conex))
                        {
                            pgCom.Parameters.AddWithValue("mac", Mac);
                            pgCom.ExecuteNonQuery();

                        }

                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                    }
                    else
                    {
                        email.EnviaErro("SelectCongGeraisLogo - VerificaMAC()", ex.ToString());
                    }
                    return false;
                }
            }
            // The second lookup means the answer reflects what the store holds after the insert,
            // not what the insert call reported.
            bool Result = await BuscaMac(StrCnn, Mac);
            return Result;
            
        }

        /// <summary>
        /// Returns true as soon as a matching aux_ssl_mac row has an id above zero. No row, an id
        /// of zero or below, or any error gives false; the web path returns the service's answer.
        /// </summary>
        private async Task<bool> BuscaMac(string StrCnn, string Mac)
        {
            if(SharedVariables.apps.VersaoWeb)
            {
                return await w_web.BuscaMac(Mac);
            }

            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // On this database path, ListVersao is replaced by an empty collection, so
                    // after VerificaMAC the property no longer holds the version list.
                    ListVersao = new ObservableCollection<global::ViewModel.ClassVersao>();
                    string SQL = "SELECT id from aux_ssl_mac where mac = @mac";
                    using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("mac", Mac);
                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if (ds1.GetInt16(ds1.GetOrdinal("id")) > 0)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                    }
                    else
                    {
                        email.EnviaErro("SelectCongGeraisLogo - BuscaMac()", ex.ToString());
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets qtd_maq on every row of aux_zallenix, using the global connection string. The number
        /// goes into the SQL as a quoted literal: 5 gives set qtd_maq ='5', which PostgreSQL
        /// converts to the column type.
        /// </summary>
        public async Task<bool> AtualizaNumeroLicencas(int numLicencas)
        {
            if(SharedVariables.apps.VersaoWeb)
            {
                // The web path sends the count as text and returns the service's result.
                return await w_web.UpdateLicenca(numLicencas.ToString());
            }
            using (Npgsql.NpgsqlConnection Conex = new Npgsql.NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex.Open();
                    string UPDATE = "update aux_zallenix " +
                                            "set qtd_maq ='" + numLicencas + "'";
                    using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(UPDATE, Conex))
                    {
                        // A failure of the UPDATE itself is caught here, written only to the
                        // console, and returns false. The outer catch covers failures when opening
                        // the connection and is the one that reports through email.EnviaErro.
                        try
                        {
                            pgCom.ExecuteNonQuery();
                            return true;
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine(ex.ToString());

                            return false;
                        }

                    }
                }

                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                    }
                    else
                    {
                        email.EnviaErro("SelectCongGeraisLogo - AtualizaNumeroLicencas()", ex.ToString());
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the server's DateStyle setting, a text like ISO, MDY. The call is synchronous on
        /// SharedVariables.apps.StrConn even when VersaoWeb is set, and it returns an empty string
        /// when no row comes back or an error occurs.
        /// </summary>
        public string VerificaFormatoDaData()
        {
            using (Npgsql.NpgsqlConnection Conex = new Npgsql.NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex.Open();

                    string SQL = "show datestyle;";
                    using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(SQL, Conex))
                    {
                        using (Npgsql.NpgsqlDataReader ds1 = pgCom.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // SHOW returns one row whose column is named DateStyle, and
                                    // the first row's value is returned immediately.
                                    return ds1.GetString(ds1.GetOrdinal("DateStyle"));
                                }
                            }
                        }
                    }
                }

                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                    }
                    else
                    {
                        email.EnviaErro("SelectCongGeraisLogo - VerificaFormatoDaData()", ex.ToString());
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// The running Application cast to App, which is null if the current application is another
        /// type; VerificaMAC reads one of its two fixed values from it.
        /// </summary>
        App app = Application.Current as App;
        Criptografia crp = new Criptografia();
        /// <summary>
        /// Used only by ListaVersao to add the missing comprado column.
        /// </summary>
        ClassUpdate Update = new ClassUpdate();
        EvreVik.Email.EnviaEmailSSL email = new EvreVik.Email.EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Handles the web-mode branches of ListaVersao, VerificaMAC, BuscaMac and
        /// AtualizaNumeroLicencas.
        /// </summary>
        global::ViewModel.ClassWebServiceRestFull.classWebConfigGerais w_web = new global::ViewModel.ClassWebServiceRestFull.classWebConfigGerais();
    }
}
