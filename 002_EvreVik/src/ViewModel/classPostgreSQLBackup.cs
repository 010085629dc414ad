/*
 * Drives PostgreSQL tooling from the desktop client. PostgreSqlDump runs pg_dump as a child
 * process that writes a custom-format backup under the user's Documents folder.
 * BuscaCaminhoDataBase asks the server for its data directory, derives the bin folder from it and
 * records the install root in SharedVariables.apps.PostgreSQL. localizarArquivo walks a folder
 * tree for an .exe and records the hit in SharedVariables.apps.pgDumpPath, which PostgreSqlDump
 * uses when the fixed pg_dump path is absent, so that search must have run for the fallback to
 * work. BuscaCaminhoDataBase, localizarArquivo and VersaoPostgres return an empty string instead
 * of throwing, while PostgreSqlDump lets some IO errors reach its caller.
 */
using Npgsql;
using System;
using System.Data;
using System.IO;
using System.Windows;
using ViewModel;

namespace EvreVik.ViewModel
{
    public class classPostgreSQLBackup
    {
        App app = Application.Current as App;

        /// <summary>
        /// Prepares the target folder, picks a pg_dump executable, then runs it with the password
        /// supplied through a temporary pgpass file. Nothing on the command line carries the
        /// password. The method blocks until pg_dump exits and does not report whether the dump
        /// succeeded.
        /// </summary>
        public void PostgreSqlDump(string StrCnn, string CNPJ, string host, string port, string database, string user,
                                    string password, string NomeBackup)
        {
            string pg_path = "";

            //pasta de backup na pasta de perso deste usuario
            string diretorio = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Example: NomeBackup "backup1" gives
            // Documents\ZALLENIX\<CNPJ>\Backup_DataBase\backup1, and the file becomes
            // backup1\backup1.backup.
            diretorio = diretorio + @"\ZALLENIX" + @"\" + CNPJ + @"\Backup_DataBase\" + NomeBackup;

            string arquivo = diretorio + @"\" + NomeBackup + ".backup"; ;

            //remove o arquivo antigo se existir 
            //isso faz com que seja efetuado apenas um backup por dia
            try
            {
                if (File.Exists(arquivo))
                    File.Delete(arquivo);

                // This checks one level deeper, at diretorio\NomeBackup\NomeBackup.
                // Directory.Delete without the recursive flag throws if that folder has contents.
                // A failure in either delete, such as a locked file, is swallowed by the empty
                // catch and also skips the check after it.
                if (Directory.Exists(diretorio + @"\" + NomeBackup))
                    Directory.Delete(diretorio + @"\" + NomeBackup);

            }
            catch (Exception)
            {}

            //cria um novo diretorio em arquivos pessoais
            if (!Directory.Exists(diretorio))
            {
                // This sits outside any try, so a failure such as no write access to Documents
                // throws to the caller.
                Directory.CreateDirectory(diretorio);
            }
                       
            //AQUI COMECA O BACKUP COM PGDUMP WIN32

            pg_path = @"C:\PrinoMex\postgres\bin\pg_dump.exe"; //usado na versao setup.exe 26/11/2019

            if (!File.Exists(pg_path))
            {
                // This fallback is the pg_dump.exe the start found in a PostgreSQL bin folder
                // (MainWindow.IniciaSistema). It may be empty, which the existence check before
                // starting pg_dump handles.
                pg_path = SharedVariables.apps.pgDumpPath;
            }

            // Aspas quotes each value so paths and names with spaces stay one argument. -Fc asks
            // pg_dump for its custom archive format and -f writes straight to arquivo. Example:
            // host localhost and port 5432 give -h "localhost" -p "5432".
            String cmdpg = "-Fc -h " + Aspas(host) + " -p " + Aspas(port) + " -d " + Aspas(database) + " -U " + Aspas(user) + " -f " + Aspas(arquivo);
            // Uses the pgpass line format host:port:database:user:password, built from the same
            // values as the command line so that pg_dump matches this entry for its own
            // connection.
            String linhaPgpass = host + ":" + port + ":" + database + ":" + user + ":" + password;

            var arquivoPgpass = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".conf");

            try
            {
                // Written as ASCII, so any character outside ASCII becomes '?' in the file.
                File.WriteAllText(arquivoPgpass, linhaPgpass, System.Text.Encoding.ASCII);

                // Repeated inside the try: if the earlier swallowed delete failed, this one throws
                // to the caller, and the password file is still removed by the finally.
                if (File.Exists(arquivo)) File.Delete(arquivo);

                // Returning here still runs the finally block, so the password file is removed
                // even when no pg_dump executable exists.
                if (!File.Exists(pg_path))
                    return;

                System.Diagnostics.ProcessStartInfo procstart = new System.Diagnostics.ProcessStartInfo(pg_path, cmdpg);
                // UseShellExecute must be false for the EnvironmentVariables entry below to reach
                // the child, and CreateNoWindow then hides its console.
                procstart.UseShellExecute = false;
                procstart.CreateNoWindow = true;
                procstart.EnvironmentVariables["PGPASSFILE"] = arquivoPgpass;

                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(procstart))
                {
                    // WaitForExit has no timeout, so the calling thread stays blocked until
                    // pg_dump ends. The password file has to outlive the child process, which is
                    // why its deletion waits in the finally until after this.
                    process.WaitForExit();
                    process.Close();
                }

            }
            finally
            {
                if (File.Exists(arquivoPgpass)) File.Delete(arquivoPgpass);
            }
        }

        /// <summary>
        /// Removes any double quotes inside the value, then wraps it in double quotes; null becomes
        /// an empty quoted pair. Example: ab"c becomes "abc".
        /// </summary>
        private string Aspas(string valor)
        {
            return "\"" + (valor ?? "").Replace("\"", "") + "\"";
        }

        /// <summary>
        /// Returns the server's bin folder derived from its data_directory setting. It returns an
        /// empty string in the web version, when no row comes back, or on any error. As side
        /// effects it deletes a fixed list of files from the folder on drive C and stores the
        /// install root in SharedVariables.apps.PostgreSQL, which LiberarAscessoRemotoPostgreSQL
        /// builds its path from.
        /// </summary>
        public string BuscaCaminhoDataBase(string StrConn)
        {
            //quando em ambiente web não existe arquivo físico
            if (SharedVariables.apps.VersaoWeb)
                return "";
            else
            {
                using (NpgsqlConnection Conn = new NpgsqlConnection(StrConn))
                {
                    try
                    {
                        Conn.Open();
                        using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT setting "
                            + "FROM pg_settings "
                            + "WHERE category = 'File Locations' and name = 'data_directory';", Conn))
                        {
                            using (NpgsqlDataReader Reader = cmd.ExecuteReader(CommandBehavior.Default))
                            {
                                if (Reader.HasRows)
                                {
                                    while (Reader.Read())
                                    {
                                        string caminho = Reader.GetString(Reader.GetOrdinal("setting"));
                                        // Replace swaps every occurrence of "data",
                                        // case-sensitively. C:\PostgreSQL\13\data gives
                                        // C:\PostgreSQL\13\bin, but D:\database\data gives
                                        // D:\binbase\bin.
                                        string pgdata = caminho.Replace("data", "bin");

                                        try
                                        {
                                            //EXCLUI OS ARQUIVOS DO INSTALADOR DA VERSÃO LOCAL
                                            if (File.Exists(@"C:\PrinoMex\zallenix.sql"))
                                                File.Delete(@"C:\PrinoMex\zallenix.sql");

                                            if (File.Exists(@"C:\PrinoMex\database.dmp"))
                                                File.Delete(@"C:\PrinoMex\database.dmp");

                                            if (File.Exists(@"C:\PrinoMex\restore_dmp.bat"))
                                                File.Delete(@"C:\PrinoMex\restore_dmp.bat");

                                            if (File.Exists(@"C:\PrinoMex\config_postgres.bat"))
                                                File.Delete(@"C:\PrinoMex\config_postgres.bat");

                                            if (File.Exists(@"C:\PrinoMex\pg_hba.conf"))
                                                File.Delete(@"C:\PrinoMex\pg_hba.conf");

                                            if (File.Exists(@"C:\PrinoMex\postgresql-13.0-1-windows-x64.exe"))
                                                File.Delete(@"C:\PrinoMex\postgresql-13.0-1-windows-x64.exe");

                                            if (File.Exists(@"C:\PrinoMex\NDP462-KB3151800-x86-x64-AllOS-ENU.exe"))
                                                File.Delete(@"C:\PrinoMex\NDP462-KB3151800-x86-x64-AllOS-ENU.exe");
                                        }
                                        catch (Exception) { }


                                        // Removing every "bin" leaves the root with a trailing
                                        // backslash; for example, C:\PostgreSQL\13\bin becomes
                                        // C:\PostgreSQL\13\.
                                        SharedVariables.apps.PostgreSQL = pgdata.Replace("bin", "");

                                        return pgdata;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // When the error text contains this phrase, ServidorLigado is set to
                        // false. Any other failure is only written to the console and falls
                        // through to the empty result.
                        if (ex.ToString().Contains("recusou ativamente"))
                            SharedVariables.apps.ServidorLigado = false;

                        Console.WriteLine(ex.ToString());
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// Reads pg_hba.conf from under SharedVariables.apps.PostgreSQL, so it depends on
        /// BuscaCaminhoDataBase having set that root first. Every exception is swallowed.
        /// </summary>
        private void LiberarAscessoRemotoPostgreSQL()
        {
            try
            {
                //procurar a string no caminho do arquivo: pg_hba.conf
                //127.0.0.1/32            md5
                //host    all             all             127.0.0.1/32            md5
                string filepath = SharedVariables.apps.PostgreSQL + @"/data/pg_hba.conf";
                string[] linhas = System.IO.File.ReadAllLines(filepath);

                int j = 0;
                foreach (string l in linhas)
                {
                    j++;
                    if (l.Substring(0, 1) != "#")
                        linhas[j] = l;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Depth-first search for an .exe whose full path contains ParteFinal. Files directly in
        /// Path are never examined, only those in its subfolders at any depth. A hit is stored in
        /// SharedVariables.apps.pgDumpPath and returned. An exception in any folder makes that call
        /// return an empty string and drop a match it had already found.
        /// </summary>
        public string localizarArquivo(string Path, string ParteFinal)
        {
            bool EstaEmExecucao = false;
            try
            {
                string caminho = string.Empty;

                foreach (string filePath in System.IO.Directory.GetDirectories(Path))
                {
                    //Verifica se contém o arquivo que procura
                    foreach (string c in System.IO.Directory.GetFiles(filePath, "*.exe"))
                    {
                        // Contains tests the whole path, so a folder name holding ParteFinal also
                        // matches. When several files match, the last one listed wins.
                        if (c.Contains(ParteFinal))
                            caminho = c.ToString();
                    }

                    //Se não foi localizado busca na subpasta
                    string resultado = localizarArquivo(filePath, ParteFinal);
                    if (!string.IsNullOrEmpty(resultado))
                    {
                        caminho = resultado;
                        EstaEmExecucao = true;
                    }

                    //Verifica se já localizou o arquivo para interromper a busca
                    if (EstaEmExecucao)
                    {
                        break;
                    }
                }

                //Verifica se o arquivo foi localizado
                if (System.IO.File.Exists(caminho))
                {
                    SharedVariables.apps.pgDumpPath = caminho;
                    EstaEmExecucao = true;
                    return caminho;
                }
            }
            catch (Exception)
            { }

            return string.Empty;
        }

        /// <summary>
        /// Returns 32 when pg_dump.exe is found under Program Files
        /// (x86)\PostgreSQL\&lt;version&gt;\bin, 64 when it is found only under the 64-bit Program
        /// Files folder, and 0 when neither has it. The x86 folder is checked first, so an install
        /// present in both reports 32. On a 32-bit OS it returns 32 without looking.
        /// </summary>
        private int _32ou64(string VersaoPostgres)
        {
            string pasta_ProgramW6432 = Environment.ExpandEnvironmentVariables(@"%ProgramW6432%");
            string pasta_ProgramFilesx86 = Environment.ExpandEnvironmentVariables(@"%ProgramFiles(x86)%");

            if (Environment.Is64BitOperatingSystem)
            {
                if (localizar_pg_dump(pasta_ProgramFilesx86 + @"\PostgreSQL\" + VersaoPostgres + @"\bin\"))
                {
                    return 32;
                }
                else
                {
                    if (localizar_pg_dump(pasta_ProgramW6432 + @"\PostgreSQL\" + VersaoPostgres + @"\bin\"))
                    {
                        return 64;
                    }
                }
            }
            else
            {
                return 32;
            }
            return 0;
        }

        /// <summary>
        /// Case-insensitive scan of one folder, not its subfolders, for pg_dump.exe. A folder that
        /// does not exist makes GetFiles throw, which yields false.
        /// </summary>
        private bool localizar_pg_dump(string Caminho)
        {
            //você deverá informar a pasta            
            DirectoryInfo dirInfo = new DirectoryInfo(Caminho);

            try
            {
                foreach (FileInfo file in dirInfo.GetFiles())
                {
                    if (file.Name.ToLower().Equals("pg_dump.exe"))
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
        /// Returns the full text of SELECT version() from the first row, unparsed, or an empty
        /// string when the connection or query fails.
        /// </summary>
        public string VersaoPostgres(string StrCnn)
        {
            using (NpgsqlConnection Conn = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conn.Open();

                    string sql = "SELECT version();";
                    using (NpgsqlCommand cmd = new NpgsqlCommand(sql, Conn))
                    {
                        NpgsqlDataReader Reader = cmd.ExecuteReader(CommandBehavior.Default);

                        if (Reader.HasRows)
                        {
                            while (Reader.Read())
                            {
                                return Reader.GetString(Reader.GetOrdinal("version"));
                            }
                        }
                    }
                }
                catch (Exception)
                { }
            }

            return "";
        }

    }
}
