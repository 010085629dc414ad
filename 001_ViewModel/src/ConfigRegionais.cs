/*
 * Keeps program settings in a local SQLite file and moves operation error logs from it to the
 * PostgreSQL server. Constructing ConfigRegionais creates the folder, the tables and one default
 * settings row on first run. Otherwise it upgrades the existing file one numbered step at a time
 * until its stored version reaches Versao_db. Exec_SQLite runs most writes on a fresh connection
 * and turns any exception into false. Reads fill the static appr.ListConfigSQLite and the
 * ListConfigImp and ListLogErrosOP properties. Error rows are written locally by InsertLogErroOP
 * and sent on by a background thread, which marks each one transmitted after its server insert.
 */
using Npgsql;
using System;
using System.IO;
using System.Data;
using System.Windows;
using System.Data.SqlClient;
using System.Threading;
using System.Collections.ObjectModel;
using ViewModel.Email;

namespace ViewModel
{
    public class ConfigRegionais
    {
        /// <summary>
        /// Path used by the constructor, Exec_SQLite, Versao, both MaxId methods, IdConfigImp,
        /// updateLogo and InsertLogErroOP. The read methods that open
        /// SharedVariables.apps.SqliteConx do not use this field. The path is built with backslash
        /// separators under the Personal folder.
        /// </summary>
        public static string sqliteFile = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\ZALLENIX\\SQLite\\ConfigRegionais.db";
        /// <summary>
        /// Schema version this code produces. A new file records it directly, while an older file
        /// runs every upgrade block numbered above its stored version. Raising it needs a matching
        /// block in the constructor that ends by writing the new number to vesao_db.
        /// </summary>
        int Versao_db = 11;
        /// <summary>
        /// Helpers created with each instance: auxFoto turns stored logo bytes into an image, email
        /// sends the error messages, and Aux converts text to numbers and dates.
        /// </summary>
        private classFoto auxFoto = new classFoto();
        private EnviaEmailSSL email = new EnviaEmailSSL();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Replaced by a new collection at the start of BuscaConfigImpressao and
        /// VerificaSeJaTemInsert, so a reference held to an earlier list keeps pointing at the old
        /// object.
        /// </summary>
        public ObservableCollection<ClassConfigImpressao> ListConfigImp { get; set; }
        /// <summary>
        /// Assigned and filled on the thread started by BuscaLogErrosOPNaoTransmitidos, not on the
        /// caller's thread.
        /// </summary>
        public ObservableCollection<ClassListLogErrosOP> ListLogErrosOP { get; set; }

        /// <summary>
        /// All file work happens here, so merely creating an instance may create the folder and
        /// database or alter an existing schema.
        /// </summary>
        public ConfigRegionais()
        {
            string query = "";
            string local = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\ZALLENIX\\SQLite\\";
            // CreateDirectory also creates any missing parent folders, so ZALLENIX and SQLite
            // appear in one call.
            if (!Directory.Exists(local))
            {
                System.IO.DirectoryInfo di = Directory.CreateDirectory(local);
            }
            // Only the presence of the file picks the path. A missing file gets the full current
            // schema, while an existing one goes through the version checks even if its tables are
            // missing.
            if (!File.Exists(sqliteFile)){
                
                // The fresh schema already holds the columns that upgrade steps 6, 7 and 9 add
                // (pdv_modo, VersaoWeb, chaveSecreta, tipo_bobina), which is why a new file can
                // start at the latest version. The version table is named vesao_db, and every
                // query in this class uses that spelling.
                query = "CREATE TABLE IF NOT EXISTS ConfigGerais (" +
                        "id INTEGER PRIMARY KEY AUTOINCREMENT," +
                        "'NomeConexao' TEXT," +
                        "'DatabaseName' TEXT," +
                        "'IpServer' TEXT DEFAULT 'localhost'," +
                        "'Porta' TEXT," +
                        "'User_Id' TEXT," +
                        "'senha' Text," +
                        "'MonitorIp' TEXT," +
                        "'MonitorPorta' TEXT," +
                        "'caminho_certificado' TEXT," +
                        "'senha_certificado' TEXT," +
                        "'info_certificado' TEXT," +
                        "'mostrar_produto_inativo' TEXT," +
                        "'habilit_pdv' TEXT DEFAULT 'N'," +
                        "'NomeCliente' TEXT," +
                        "'CNPJ' TEXT," +
                        "'preferencial' TEXT DEFAULT 'N'," +
                        "'imgLogo' BLOB," +
                        "'impressora_pdv' Text," +
                        "'VersaoWeb' Text DEFAULT 'N'," +
                        "'chaveSecreta' Text," +
                        "'pdv_modo' Text," +
                        "'tipo_bobina' INTEGER DEFAULT '80');" +

                        "CREATE TABLE IF NOT EXISTS vesao_db (" +
                        "'versao' INTEGER);";

                // Both CREATE statements travel in one command text, and Microsoft.Data.Sqlite
                // runs them in sequence.
                Exec_SQLite(query);

                // Adds the single default connection row, marked preferencial 'S' so updateLogo
                // has a row to write to, and stores Versao_db as the version. imgLogo and
                // info_certificado are left NULL, and VersaoWeb takes its default 'N'.
                query = "insert into ConfigGerais (" +
                    "NomeConexao, " +
                    "DatabaseName, " +
                    "IpServer, " +
                    "Porta, " +
                    "User_Id, " +
                    "senha, " +
                    "MonitorIp, " +
                    "MonitorPorta, " +
                    "caminho_certificado, " +
                    "senha_certificado, " +
                    "mostrar_produto_inativo," +
                    "habilit_pdv, " +
                    "NomeCliente, " +
                    "CNPJ," +
                    "preferencial," +
                    "impressora_pdv, " +
                    "chaveSecreta, " +
                    "pdv_modo, " +
                    "tipo_bobina" +
                    ") values (" +
                    "'SSL', " +
                    "'ZALLENIX', " +
                    "'localhost', " +
                    "'5432'," +
                    "'zallenix'," +
                    "'<DB_PASSWORD>'," +
                    "'localhost'," +
                    "'3434'," +
                    "''," +
                    "''," +
                    "'S'," +
                    "'N'," +
                    "''," +
                    "''," +
                    "'S'," +
                    "''," +
                    "''," +
                    "'pdv+caixa'," +
                    "'80'); " +
                    "insert into vesao_db (versao) values " +
                    "('" + Versao_db.ToString() + "');";
                Exec_SQLite(query);


                // These tables are built after the version is already recorded, and none of their
                // results is checked.
                query = this.CriaTabelaTelaContasReceber();
                Exec_SQLite(query);

                query = this.CriaTabelaTelaContasPagar();
                Exec_SQLite(query);

                query = this.CriaTabelaConfigImpressao();
                Exec_SQLite(query);

                query = this.CriaTabelaLogErroOP();
                Exec_SQLite(query);
            }
            else
            {
                // Versao returns 0 when vesao_db cannot be read, which sends the file through
                // every step below.
                int Versao_atual_db = this.Versao();
                // Each check compares against the version read once above, so the steps run in
                // ascending order and each one writes its own number afterwards. A file at version
                // 7 runs steps 8, 9, 10 and 11 and ends at 11. Steps 6 to 10 write their number
                // whatever Exec_SQLite returned, and only step 11 depends on success.
                if (Versao_atual_db < Versao_db)
                {
                    if (Versao_atual_db < 6)
                    {
                        // pdv_modo is added without a default, so the update fills existing rows
                        // with 'pdv+caixa', the same value a fresh file gets.
                        query = "ALTER TABLE ConfigGerais ADD COLUMN pdv_modo TEXT; update ConfigGerais set pdv_modo = 'pdv+caixa'; ";
                        Exec_SQLite(query);
                        query = "update vesao_db set versao = '6';";
                        Exec_SQLite(query);
                    }

                    if (Versao_atual_db < 7)
                    {
                        // VersaoWeb has a default but chaveSecreta does not, so the updates give
                        // existing rows 'N' and an empty string rather than NULL.
                        query = "ALTER TABLE ConfigGerais ADD COLUMN VersaoWeb Text DEFAULT 'N'; ALTER TABLE ConfigGerais ADD COLUMN chaveSecreta Text; update ConfigGerais set VersaoWeb = 'N'; update ConfigGerais set chaveSecreta = ''; ";
                        Exec_SQLite(query);
                        query = "update vesao_db set versao = '7';";
                        Exec_SQLite(query);
                    }

                    if (Versao_atual_db < 8)
                    {
                        // Each builder's text ends with an insert, so running it adds one row of
                        // 'T' flags to its table.
                        query = this.CriaTabelaTelaContasReceber();
                        Exec_SQLite(query);

                        query = this.CriaTabelaTelaContasPagar();
                        Exec_SQLite(query);

                        query = "update vesao_db set versao = '8';";
                        Exec_SQLite(query);
                    }

                    if (Versao_atual_db < 9)
                    {
                        // The DEFAULT of 80 supplies the value for existing rows, so no update
                        // statement follows.
                        query = "ALTER TABLE ConfigGerais ADD COLUMN 'tipo_bobina' INTEGER DEFAULT '80';";
                        Exec_SQLite(query);
                        query = "update vesao_db set versao = '9';";
                        Exec_SQLite(query);
                    }

                    if (Versao_atual_db < 10)
                    {
                        // Unlike the earlier builders, this CREATE has no IF NOT EXISTS, and its
                        // result is not checked before the version moves to 10.
                        query = this.CriaTabelaConfigImpressao();
                        Exec_SQLite(query);
                        query = "update vesao_db set versao = '10';";
                        Exec_SQLite(query);
                    }

                    if (Versao_atual_db < 11)
                    {
                        query = this.CriaTabelaLogErroOP();
                        // Version 11 is written only when the LogErrosOP create succeeds.
                        // Otherwise the stored version stays below 11 and this step is tried again
                        // on the next construction.
                        if (Exec_SQLite(query))
                        {
                            query = "update vesao_db set versao = '11';";
                            Exec_SQLite(query);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns SQL text only, and the caller runs it. All column flags default to 'T', and the
        /// trailing insert adds one row with those defaults each time the text runs.
        /// </summary>
        private string CriaTabelaTelaContasReceber()
        {
            return "CREATE TABLE IF NOT EXISTS TelaContasReceber (" +
                      "id INTEGER PRIMARY KEY AUTOINCREMENT," +
                      "'col_num_nfe' TEXT DEFAULT 'T'," +
                      "'col_data_emissao' TEXT DEFAULT 'T'," +
                      "'col_vJuros' TEXT DEFAULT 'T'," +
                      "'col_vDesconto' TEXT DEFAULT 'T'," +
                      "'col_vpago' TEXT DEFAULT 'T'," +
                      "'col_data_baixa' TEXT DEFAULT 'T'," +
                      "'col_obs' TEXT DEFAULT 'T'," +
                      "'col_dias_atrazo' TEXT DEFAULT 'T');" +
                      "insert into TelaContasReceber (col_num_nfe) values ('T');";
        }

        /// <summary>
        /// Same columns and trailing insert as the receivables table, for TelaContasPagar.
        /// </summary>
        private string CriaTabelaTelaContasPagar()
        {
            return "CREATE TABLE IF NOT EXISTS TelaContasPagar (" +
                    "id INTEGER PRIMARY KEY AUTOINCREMENT," +
                    "'col_num_nfe' TEXT DEFAULT 'T'," +
                    "'col_data_emissao' TEXT DEFAULT 'T'," +
                    "'col_vJuros' TEXT DEFAULT 'T'," +
                    "'col_vDesconto' TEXT DEFAULT 'T'," +
                    "'col_vpago' TEXT DEFAULT 'T'," +
                    "'col_data_baixa' TEXT DEFAULT 'T'," +
                    "'col_obs' TEXT DEFAULT 'T'," +
                    "'col_dias_atrazo' TEXT DEFAULT 'T');" +
                      "insert into TelaContasPagar (col_num_nfe) values ('T');";
        }

        /// <summary>
        /// id_config_geral is UNIQUE, so each settings row has at most one printing row, and
        /// VerificaSeJaTemInsert relies on this to turn its insert into an update. The defaults
        /// (fonts 14, 13, 13, 10, 13, bobina 58, espacamento_troco 61) match the fallback entry
        /// built in BuscaConfigImpressao.
        /// </summary>
        private string CriaTabelaConfigImpressao() {
            return "CREATE TABLE ConfigImpressao (" +
                    "id INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE," +
                    "id_config_geral INTEGER UNIQUE," +
                    "font_cab_tab_prod DECIMAL(5, 2) DEFAULT(14)," +
                    "cab_tab_prod TEXT DEFAULT('Cód.     Descrição     Qtd.      VlrUnit.   VlrTot')," +
                    "font_resumo_valores DECIMAL(5, 2) DEFAULT(13)," +
                    "font_forma_pag DECIMAL(5, 2) DEFAULT(13)," +
                    "font_chave_nfe DECIMAL(5, 2) DEFAULT(10)," +
                    "fonte_tributos DECIMAL(5, 2) DEFAULT(13)," +
                    "bobina INTEGER DEFAULT(58)," +
                    "espacamento_troco INTEGER DEFAULT(61)); ";
        }

        /// <summary>
        /// Rows start with transmitido 0 and are set to 1 once copied to the server. data is stored
        /// as text and parsed back when read.
        /// </summary>
        private string CriaTabelaLogErroOP() {
            return "CREATE TABLE LogErrosOP (" +
                    "id INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE," +
                    "num_op INTEGER," +
                    "erro TEXT," +
                    "data TEXT," +
                    "transmitido INTEGER DEFAULT(0) ); ";
        }

        /// <summary>
        /// Opens a new connection to sqliteFile for each call and runs the whole text. Any
        /// exception, whether from bad SQL, a locked file or a missing table, becomes false with no
        /// detail. Statements that ran before a failing one in the same text stay applied, since no
        /// transaction wraps them.
        /// </summary>
        public bool Exec_SQLite(string query)
        {
            try
            {
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + sqliteFile))
                {
                    connection.Open();
                    using (var command = new Microsoft.Data.Sqlite.SqliteCommand(query, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                    connection.Close();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns versao from the first row of vesao_db. An empty table, a missing table or any
        /// error gives 0, which is below every upgrade threshold in the constructor.
        /// </summary>
        public int Versao()
        {
            try
            {
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + sqliteFile))
                {
                    connection.Open();
                    using (var command = new Microsoft.Data.Sqlite.SqliteCommand("SELECT versao FROM vesao_db", connection))
                    {
                        using (var dr = command.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    // Returning here leaves the loop and the using blocks, which
                                    // dispose the reader and the connection.
                                    return dr.GetInt32(0);
                                }
                            }
                            connection.Close();
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Highest id in ConfigGerais, or 0 when no value can be read or any error occurs.
        /// </summary>
        public int MaxId()
        {
            try
            {
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + sqliteFile))
                {
                    connection.Open();
                    using (var command = new Microsoft.Data.Sqlite.SqliteCommand("SELECT Max(id) as id FROM ConfigGerais", connection))
                    {
                        using (var dr = command.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    return dr.GetInt32(0);
                                }
                            }
                            connection.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Writes the bytes to every row marked preferencial 'S' and returns true when at least one
        /// row changed. With no such row it returns false. The image travels as a binary parameter
        /// rather than being spliced into the SQL.
        /// </summary>
        public bool updateLogo(byte[] byteArray)
        {
            try
            {
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + sqliteFile))
                {
                    connection.Open();

                    using (var command = new Microsoft.Data.Sqlite.SqliteCommand("update ConfigGerais set imgLogo=@image where preferencial = 'S'", connection))
                    {
                        Microsoft.Data.Sqlite.SqliteParameter dirImage = new Microsoft.Data.Sqlite.SqliteParameter("@image", System.Data.DbType.Binary);
                        dirImage.Value = byteArray;
                        command.Parameters.Add(dirImage);
                        int affRows = command.ExecuteNonQuery();
                        return (affRows > 0) ? true : false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks through StrConn for a database named 'postgres' and creates it when
        /// VerificaSeExiste reports 0. Errors from either step are written to the console only and
        /// never reach the caller.
        /// </summary>
        public void VerificaSePostgresExiste(string StrConn)
        {
            try
            {
                if (VerificaSeExiste(StrConn) == 0)
                {
                    try
                    {
                        using (var conn = new NpgsqlConnection(StrConn))
                        {
                            conn.Open();

                            // Creates the database from template0 with UTF8 encoding and
                            // Portuguese_Brazil.1252 collation, then gives ownership to the
                            // zallenix role, all in one command.
                            using (var command = new NpgsqlCommand("CREATE DATABASE \"postgres\" WITH TEMPLATE = template0 ENCODING = 'UTF8' LC_COLLATE = 'Portuguese_Brazil.1252' LC_CTYPE = 'Portuguese_Brazil.1252'; ALTER DATABASE \"postgres\" OWNER TO zallenix;", conn))
                            {
                                command.ExecuteNonQuery();
                                conn.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Returns 1 when pg_database lists 'postgres' and 0 otherwise. A failed connection or
        /// query also yields 0, so the caller then attempts creation with the same connection
        /// string.
        /// </summary>
        private int VerificaSeExiste(string StrConn)
        {
            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(StrConn))
                {
                    try
                    {
                        conn.Open();

                        using (NpgsqlCommand command = new NpgsqlCommand("SELECT 1 as Name FROM pg_database WHERE datname='postgres'", conn))
                        {
                            using (var dr = command.ExecuteReader(CommandBehavior.Default))
                            {
                                if (dr.HasRows)
                                {
                                    while (dr.Read())
                                    {
                                        return dr.GetInt32(dr.GetOrdinal("Name"));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            catch (Exception)
            { }
            return 0;
        }

        /// <summary>
        /// Reads every ConfigGerais row from SharedVariables.apps.SqliteConx and appends one
        /// ListConfigRegionais per row to the static appr.ListConfigSQLite without clearing it, so
        /// a second call adds the rows again. Exceptions are not caught here.
        /// </summary>
        public void BuscaConfigRegionais()
        {
            using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + SharedVariables.apps.SqliteConx))
            {
                connection.Open();
                string query = "select * from ConfigGerais";
                using (var command = new Microsoft.Data.Sqlite.SqliteCommand(query, connection))
                {
                    using (var dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            byte[] binaryData = null;
                            // A NULL imgLogo, as on a freshly created row, passes null to
                            // DecodificarFoto.
                            if (dr["imgLogo"] != null && !Convert.IsDBNull(dr["imgLogo"]))
                            {
                                binaryData = (byte[])dr["imgLogo"];
                            }

                            // MonitorIp and MonitorPorta are passed as empty strings rather than
                            // read from the row, and pdv_modo is not read. VersaoWeb is true for
                            // any stored text except exactly 'N', including NULL. Convert.ToInt16
                            // on id throws for ids above 32767.
                            appr.ListConfigSQLite.Add(new ListConfigRegionais(
                                Convert.ToInt16(dr["id"].ToString()),
                                dr["NomeConexao"].ToString(),
                                dr["DatabaseName"].ToString(),
                                dr["IpServer"].ToString(),
                                dr["Porta"].ToString(),
                                dr["User_Id"].ToString(),
                                dr["senha"].ToString(),
                                "",
                                "",
                                dr["caminho_certificado"].ToString(),
                                dr["senha_certificado"].ToString(),
                                dr["info_certificado"].ToString(),
                                dr["mostrar_produto_inativo"].ToString(),
                                dr["habilit_pdv"].ToString(),
                                dr["NomeCliente"].ToString(),
                                dr["CNPJ"].ToString(),
                                dr["preferencial"].ToString(),
                                auxFoto.DecodificarFoto(binaryData),
                                dr["impressora_pdv"].ToString(),
                                (dr["VersaoWeb"].ToString().Equals("N"))? false : true,
                                dr["chaveSecreta"].ToString(),
                                Aux.StringToInt(dr["tipo_bobina"].ToString())
                            ));
                        }
                    }
                }

                connection.Close();
            }
        }

        /// <summary>
        /// Returns the printing settings for one settings row. Because id_config_geral is UNIQUE,
        /// the list holds a single entry: the stored row, or a default entry with id 0 and
        /// id_config_geral 0 when none exists.
        /// </summary>
        public ObservableCollection<ClassConfigImpressao> BuscaConfigImpressao(int id_config_geral)
        {
            ListConfigImp = new ObservableCollection<ClassConfigImpressao>();
            using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + SharedVariables.apps.SqliteConx))
            {
                connection.Open();
                // The integer enters the SQL text as a quoted literal, and the column's integer
                // affinity converts that text to a number before comparing.
                string query = "select * from ConfigImpressao where id_config_geral ='"+id_config_geral +"'";
                using (var command = new Microsoft.Data.Sqlite.SqliteCommand(query, connection))
                {
                    using (var dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            ListConfigImp.Add(new ClassConfigImpressao(
                                Convert.ToInt16(dr["id"].ToString()),
                                Convert.ToInt16(dr["id_config_geral"].ToString()),
                                Aux.ConverterParaFloat(dr["font_cab_tab_prod"].ToString()),
                                dr["cab_tab_prod"].ToString(),
                                Aux.ConverterParaFloat(dr["font_resumo_valores"].ToString()),
                                Aux.ConverterParaFloat(dr["font_forma_pag"].ToString()),
                                Aux.ConverterParaFloat(dr["font_chave_nfe"].ToString()),
                                Aux.ConverterParaFloat(dr["fonte_tributos"].ToString()),
                                Convert.ToInt16(dr["espacamento_troco"].ToString()),
                                Convert.ToInt16(dr["bobina"].ToString())
                            ));
                        }
                    }
                }

                connection.Close();
            }

            // The values here mirror the table defaults, so the fallback prints like a freshly
            // inserted row.
            if(this.ListConfigImp == null || this.ListConfigImp.Count == 0)
                this.ListConfigImp.Add(new ClassConfigImpressao(0, 0, 14, "Cód.     Descrição     Qtd.      VlrUnit.   VlrTot", 13, 13, 10, 13, 61, 58));

            return ListConfigImp;
        }

        /// <summary>
        /// Returns the id of the row for this configuration and paper width. If no such row exists,
        /// it writes the requested width to this configuration's single row, inserting the row when
        /// missing, and returns that row's id. It also replaces ListConfigImp with an empty list.
        /// </summary>
        public int VerificaSeJaTemInsert(int id_config_geral, int bobina)
        {
            ListConfigImp = new ObservableCollection<ClassConfigImpressao>();
            using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + SharedVariables.apps.SqliteConx))
            {
                connection.Open();
                // Matches both id_config_geral and bobina. A row for the same configuration with
                // another width does not match and falls through to the write below.
                string query = "select id from ConfigImpressao where id_config_geral ='" + id_config_geral + "' and bobina='" + bobina.ToString() + "'";
                using (var command = new Microsoft.Data.Sqlite.SqliteCommand(query, connection))
                {
                    using (var dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // The first match returns at once, and the UNIQUE column allows at
                            // most one.
                            return Convert.ToInt16(dr["id"].ToString());
                        }
                    }
                }

                connection.Close();
            }

            // Because id_config_geral is UNIQUE, a row with another bobina value is updated to the
            // requested width instead of adding a second row.
            Exec_SQLite("insert or ignore into ConfigImpressao (id_config_geral, bobina) values ('"+ id_config_geral +"', '" + bobina.ToString() + "'); " +
                "update ConfigImpressao set bobina = '" + bobina.ToString() + "' where id_config_geral = '" + id_config_geral + "';");
            // Looks up by id_config_geral alone, which after the write is the row now holding the
            // requested width, and returns 0 if the write failed and no row exists. The lookup
            // above reads SharedVariables.apps.SqliteConx, while the write and IdConfigImp use
            // sqliteFile.
            return IdConfigImp(id_config_geral);
        }

        /// <summary>
        /// Parameterised lookup of the printing row's id. ExecuteScalar gives null when no row
        /// matches, and that maps to 0 like any error.
        /// </summary>
        private int IdConfigImp(int id_config_geral)
        {
            try
            {
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + sqliteFile))
                {
                    connection.Open();
                    using (var command = new Microsoft.Data.Sqlite.SqliteCommand("SELECT id FROM ConfigImpressao where id_config_geral = @id_config_geral", connection))
                    {
                        command.Parameters.AddWithValue("@id_config_geral", id_config_geral);
                        object id = command.ExecuteScalar();
                        return (id == null || id is DBNull) ? 0 : Convert.ToInt32(id);
                    }
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Highest id in ConfigImpressao, or 0 when nothing can be read or an error occurs.
        /// </summary>
        public int MaxIdConfigImp()
        {
            try
            {
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + sqliteFile))
                {
                    connection.Open();
                    using (var command = new Microsoft.Data.Sqlite.SqliteCommand("SELECT Max(id) as id FROM ConfigImpressao", connection))
                    {
                        using (var dr = command.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    return dr.GetInt32(0);
                                }
                            }
                            connection.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Starts a new thread and returns at once, so the caller cannot see when ListLogErrosOP is
        /// filled or the sends finish. A new Thread is a foreground thread by default, so it keeps
        /// the process alive until it ends.
        /// </summary>
        public void BuscaLogErrosOPNaoTransmitidos()
        {
            Thread td = new Thread(() =>
            {
                // Any error outside the per-row handling, such as a failed local read, ends the
                // thread with no message.
                try
                {
                    ListLogErrosOP = new ObservableCollection<ClassListLogErrosOP>();
                    using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + SharedVariables.apps.SqliteConx))
                    {
                        connection.Open();
                        string query = "select * from LogErrosOP where transmitido ='0';";
                        using (var command = new Microsoft.Data.Sqlite.SqliteCommand(query, connection))
                        {
                            using (var dr = command.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    // transmitido is read with GetBoolean, so a stored 0 reads as
                                    // false. data is parsed from the text written by
                                    // InsertLogErroOP.
                                    ListLogErrosOP.Add(new ClassListLogErrosOP(
                                        dr.GetInt32(dr.GetOrdinal("id")),
                                        dr.GetInt32(dr.GetOrdinal("num_op")),
                                        dr.GetString(dr.GetOrdinal("erro")),
                                        Aux.ConverterParaData(dr.GetString(dr.GetOrdinal("data"))), 
                                        dr.GetBoolean(dr.GetOrdinal("transmitido"))
                                    ));
                                }
                            }
                        }
                        connection.Close();
                    }

                    if(this.ListLogErrosOP != null)
                    {
                        foreach(ClassListLogErrosOP Erro in this.ListLogErrosOP)
                        {
                            try
                            {
                                // The email goes out before the server insert. If the insert
                                // fails, the row stays untransmitted and is emailed again on the
                                // next call, and the catch sends a second email carrying the
                                // exception.
                                email.EnviaErro("Erro ao Movimentar Estoque OP-"+ Erro.num_op, Erro.erro);

                                using (var conn = new NpgsqlConnection(SharedVariables.apps.StrConn))
                                {
                                    conn.Open();
                                    string query = "insert into log_erros_op (num_op, erro, data) values (@num_op, @erro, @data);";
                                    using (var command = new NpgsqlCommand(query, conn))
                                    {
                                        command.Parameters.AddWithValue("num_op", Erro.num_op);
                                        command.Parameters.AddWithValue("erro", Erro.erro);
                                        command.Parameters.AddWithValue("data", Erro.data);
                                        command.ExecuteNonQuery();
                                        // The local row is marked only after the server insert
                                        // returned without error. Exec_SQLite's result is not
                                        // checked, so a failed mark leaves the row to be sent
                                        // again.
                                        Exec_SQLite("update LogErrosOP set transmitido='1' where id='"+ Erro.id +"';");
                                    }
                                }
                            }catch(Exception ex)
                            {
                                email.EnviaErro("ConfigRegionais BuscaLogErrosOPNaoTransmitidos()", Erro.num_op +" | "+ Erro.erro + " | "+ ex.ToString());
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
            td.Start();
        }

        /// <summary>
        /// Writes one untransmitted row to the local LogErrosOP table and returns true, or false on
        /// any error. SharedVariables.apps.ErrosSQL is cleared first, even when the insert then
        /// fails.
        /// </summary>
        public bool InsertLogErroOP(int num_op, string Erro)
        {
            try
            {
                SharedVariables.apps.ErrosSQL = "";
                string sql = "insert into LogErrosOP (num_op, Erro, data) values (@num_op, @erro, @data);";
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + sqliteFile))
                {
                    connection.Open();
                    using (var command = new Microsoft.Data.Sqlite.SqliteCommand(sql, connection))
                    {
                        // num_op is sent as text, and the column's INTEGER affinity stores numeric
                        // text as an integer, which GetInt32 reads back later.
                        command.Parameters.AddWithValue("@num_op", num_op.ToString());
                        command.Parameters.AddWithValue("@erro", Erro ?? "");
                        // The timestamp uses the current culture's default format, so
                        // Aux.ConverterParaData must parse that same format when the row is read
                        // back.
                        command.Parameters.AddWithValue("@data", DateTime.Now.ToString());
                        command.ExecuteNonQuery();
                    }
                    connection.Close();
                }
                return true;
            }catch(Exception ex)
            {
                return false;
            }
        }
    }
}
