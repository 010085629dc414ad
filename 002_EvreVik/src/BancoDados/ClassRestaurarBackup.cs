/*
 * Restores the PostgreSQL database named by SharedVariables.apps.DataBaseName from a .zip or
 * .backup file. RestauraBackup fills the instance fields that the other methods read (file name,
 * folder, connection string and password), so it must run first. It then chains unzipping when
 * needed, dropping the database, recreating it and running pg_restore, and stops at the first step
 * that returns false. Each step reports its own failure through email.EnviaErro.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Npgsql;
using System.IO.Compression;
using System.Windows;
using ViewModel;
using EvreVik.Email;

namespace EvreVik.BancoDados
{
    public class ClassRestaurarBackup
    {
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        ViewModel.classPostgreSQLBackup bp = new ViewModel.classPostgreSQLBackup();
        /// <summary>
        /// Built to connect to the postgres maintenance database rather than the target, because
        /// PostgreSQL refuses to drop a database that the session is connected to.
        /// </summary>
        string StrConn = "";
        string Senha = "";
        string destinationPath = "";
        string FileName = "";
        string Extencao = "";

        public bool RestauraBackup(string Caminho)
        {


            if (String.IsNullOrEmpty(SharedVariables.apps.pgDumpPath))
            {
                MessageBox.Show("Estamos preparando algumas coisas, tente novamente em alguns minutos!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                email.EnviaErro("ClassRestaurarBackup - RestauraBackup()", "A variavel apps.pgDumpPath, ainda não tinha sido carregada");
                return false;
            }

             FileName = System.IO.Path.GetFileName(Caminho);
             Extencao = System.IO.Path.GetExtension(Caminho);
            // Removing the file name leaves the folder with its trailing separator: for
            // C:\B\x.zip, FileName is x.zip and destinationPath is C:\B\.
            destinationPath = Caminho.Replace(FileName, "");


            //Define StrConn 
            foreach (ListConfigRegionais c in appr.ListConfigSQLite.Where(x => x.preferencial.Equals("S")))
            {
                StrConn = "Server=" + c.IpServer + ";Port=" + c.Porta + ";Database=postgres; User Id = " + c.User_Id + ";Password=" + c.senha;
                Senha = c.senha;
            }


            // The extension check ignores case. A file with any other extension goes straight to
            // pg_restore.
            if (Extencao.ToLower().Equals(".zip"))
            {
                if (DescompactaZip(Caminho))
                    if (DeletaBancoDeDados())
                        if (CriaBancoDeDados())
                            return RestauraBanco();
            }
            else
            {
                if (DeletaBancoDeDados())
                    if (CriaBancoDeDados())
                        return  RestauraBanco();
            }
        


            return false;
        }

        /// <summary>
        /// Every entry is extracted, overwriting, to the archive's path with .zip replaced by
        /// .backup, which is the file RestauraBanco restores. When the archive has several entries,
        /// the last one extracted is kept.
        /// </summary>
        bool DescompactaZip(string Caminho)
        {
            try
            {
                // Open an existing zip file for reading
                using (ZipArchive archive = ZipFile.OpenRead(Caminho))
                {
                    // Iterate over each entry in the zip file
                    foreach (var entry in archive.Entries)
                    {
                        // Extract the entry to a file in the destination directory
                        string CaminhoDescompatar = Caminho.Replace(".zip", ".backup");

                        entry.ExtractToFile(CaminhoDescompatar, true);
                    }
                }
            }
            catch (Exception ex)
            {
               email.EnviaErro("ClassRestaurarBackup - DescompactaZip()", ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Double-quotes the name as a PostgreSQL identifier and doubles any inner double quotes,
        /// so a"b becomes "a""b". LiteralBanco does the same with single quotes to make a string
        /// literal.
        /// </summary>
        string IdentificadorBanco()
        {
            return "\"" + (SharedVariables.apps.DataBaseName ?? "").Replace("\"", "\"\"") + "\"";
        }

        string LiteralBanco()
        {
            return "'" + (SharedVariables.apps.DataBaseName ?? "").Replace("'", "''") + "'";
        }

        bool DeletaBancoDeDados()
        {
            // The order matters. Revoking CONNECT first stops new sessions, the next statement
            // ends the existing sessions other than this one, and only then can DROP succeed. The
            // DO block skips the revoke when the database doesn't exist.
            if (!ExcutaSQL("DO $$ BEGIN IF EXISTS (SELECT 1 FROM pg_database WHERE datname = " + LiteralBanco() + ") THEN EXECUTE format('REVOKE CONNECT ON DATABASE %I FROM public', " + LiteralBanco() + "); END IF; END $$;"))
                return false;

            if (!ExcutaSQL("SELECT pid, pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = " + LiteralBanco() + " AND pid <> pg_backend_pid();"))
                return false;

            if (!ExcutaSQL("DROP DATABASE IF EXISTS " + IdentificadorBanco() + ";"))
                return false;

            return true;
        }

        bool CriaBancoDeDados()
        {
           
            // template0 is used because PostgreSQL allows an encoding and locale different from
            // the template's only when the template is template0.
            if (!ExcutaSQL("CREATE DATABASE " + IdentificadorBanco() + " WITH TEMPLATE = template0 ENCODING = 'UTF8' LC_COLLATE = 'Portuguese_Brazil.1252' LC_CTYPE = 'Portuguese_Brazil.1252';"))
                return false;

            if (!ExcutaSQL("ALTER DATABASE " + IdentificadorBanco() + " OWNER TO zallenix;"))
                return false;

            if (!ExcutaSQL("GRANT CONNECT ON DATABASE " + IdentificadorBanco() + " TO public;"))
                return false;

            return true;
        }

        bool RestauraBanco()
        {
            string pgRestorePath = bp.BuscaCaminhoDataBase(StrConn) + "/pg_restore.exe";
            // pg_restore logs in with the preferred connection's password, as the backup's pg_dump
            // does.
            Environment.SetEnvironmentVariable("PGPASSWORD", Senha);

            // For a zip, this is the file that DescompactaZip extracted. For a .backup input,
            // FileName is unchanged, so this is the input file itself.
            string BackupFilePath = destinationPath + FileName.Replace(".zip", ".backup");

            // Set the command-line arguments for pg_restore
            NpgsqlConnectionStringBuilder csb = new NpgsqlConnectionStringBuilder(StrConn);
            // Host and port come from StrConn through NpgsqlConnectionStringBuilder, the user and
            // role are fixed, and -v makes the output verbose. PGPASSWORD, set above for the whole
            // process, is inherited by the started pg_restore.
            string arguments = $" -h \"{csb.Host}\" -p {csb.Port} -U zallenix -d \"{SharedVariables.apps.DataBaseName}\" --role=\"zallenix\" -v \"{BackupFilePath}\"";

            // Configure the process start info
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = pgRestorePath,
                Arguments = arguments,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal
            };

            try
            {
                // Start the pg_restore process
                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo))
                {
                    // Wait for the process to exit
                    process.WaitForExit();

                    // WaitForExit blocks this thread until pg_restore ends, and any non-zero exit
                    // code counts as a failure.
                    if (process.ExitCode != 0)
                    {
                        email.EnviaErro("ClassRestaurarBackup - RestauraBanco()", "pg_restore retornou código " + process.ExitCode);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                email.EnviaErro("ClassRestaurarBackup - RestauraBanco()", ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each statement gets its own connection and no explicit transaction. DROP DATABASE and
        /// CREATE DATABASE need this, because PostgreSQL rejects them inside a transaction block.
        /// Any exception is emailed and turned into false.
        /// </summary>
        bool ExcutaSQL(string SQL)
        {
            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(StrConn))
                {
                    connection.Open();

                    // Create the SQL command
                    using (NpgsqlCommand command = new NpgsqlCommand(SQL, connection))
                    {
                        // Execute the command
                        command.ExecuteNonQuery();

                        // Close the connection
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                email.EnviaErro("ClassRestaurarBackup - ExcutaSQL()", ex.ToString());
                return false;
            }


            return true;
        }
    }
}
