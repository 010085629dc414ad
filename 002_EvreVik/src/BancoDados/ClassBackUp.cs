/*
 * Makes database backups and sends them off the machine, either to Dropbox or by email.
 * VerificaParaFazerBackup checks the sGerais.ListVersao rows to see whether a backup is due, and
 * for each due row it starts CriaBackupDropBox on a new thread. That method trims old copies in
 * the Dropbox Backup folder, dumps and zips the database, uploads the zip, then records
 * ultimo_backup. CriaBackUpZip does the same local steps and ends by handing the zip to
 * EnviaPorEmailBancoDados. Both build their paths from myCNPJ and the current short date, and they
 * call ApagaBackupAnterior first so that a rerun on the same day starts clean.
 */
using Dropbox.Api.Files;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using ViewModel;
using EvreVik.Email;

namespace EvreVik.BancoDados
{
    public class ClassBackUp
    {
        private EvreVik.Selects.Controles sGerais = new EvreVik.Selects.Controles();
        ClassUpdate SQL = new ClassUpdate();
        App app = App.Current as App;
        /// <summary>
        /// This one instance serves both the error reports sent through EnviaErro and the backup
        /// mail, whose parameters and attachment EnviaPorEmailBancoDados sets on it.
        /// </summary>
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        ViewModel.classPostgreSQLBackup bp = new ViewModel.classPostgreSQLBackup();
        /// <summary>
        /// Holds the dates parsed from the zip names in the Dropbox Backup folder.
        /// CriaBackupDropBox clears it before each listing, so it holds only the latest listing,
        /// and every thread started from this instance uses the same list.
        /// </summary>
        List<DateTime> ListaData = new List<DateTime>();

        public async void VerificaParaFazerBackup()
        {
            if (!SharedVariables.apps.ServidorLigado)
                return;


            // CriaBackupDropBox checks myCNPJ again itself, because it can also be called
            // directly.
            if (SharedVariables.apps.heServidor && !String.IsNullOrEmpty(SharedVariables.apps.myCNPJ))
            {
                // The list is loaded only when it is null or empty. An already loaded list is
                // reused, so the ultimo_backup values read below come from that earlier load.
                if (sGerais.ListVersao == null || sGerais.ListVersao.Count() == 0)
                    await sGerais.ListaVersao(SharedVariables.apps.StrConn);

                foreach (ClassVersao v in sGerais.ListVersao)
                {
                    // Days counts whole days, truncated. A backup taken 7 days 20 hours ago gives
                    // 7, which is not greater than a dias_backup of 7, so a backup is due only
                    // once 8 whole days have passed.
                    TimeSpan dias = DateTime.Now.Subtract(v.ultimo_backup);
                    int DiasDecorido = dias.Days;
                    // A separate thread is started for each row that qualifies, and each one calls
                    // CriaBackupDropBox on this same instance. Because the threads are background
                    // threads, they don't keep the process alive when it exits.
                    if (DiasDecorido > v.dias_backup && v.faz_backup)
                        new Thread(() =>
                        {
                            CriaBackupDropBox();
                        })
                        { IsBackground = true }.Start();
                }
            }
        }

        /// <summary>
        /// Because this is async void, callers can't await it or see its exceptions. Errors caught
        /// here go to email.EnviaErro.
        /// </summary>
        public async void CriaBackupDropBox()
        {
            try
            {
                if (String.IsNullOrEmpty(SharedVariables.apps.myCNPJ))
                    return;

                // Local paths use myCNPJ with slashes turned into hyphens, while Dropbox paths use
                // Aux.SemFormatacao(myCNPJ).
                string CNPJ = SharedVariables.apps.myCNPJ.Replace(@"/", "-");
                // The name is a fixed prefix plus the current short date with slashes turned into
                // hyphens. Two runs on the same day therefore produce the same name, which is why
                // ApagaBackupAnterior runs first.
                string NomeArquivo = "ZALLENIX_" + DateTime.Now.ToShortDateString().Replace(@"/", @"-");
                // CaminhoDump is the per-day folder and DumpPg is the .backup file inside it.
                // ArqZip sits beside that folder, so the archive is not inside the directory being
                // zipped; it is moved into the folder afterwards.
                string DumpPg = SharedVariables.apps.PathMeusDocumentos + @"\ZALLENIX\" + CNPJ + @"\Backup_DataBase\" + NomeArquivo + @"\" + NomeArquivo + ".backup";
                string CaminhoDump = SharedVariables.apps.PathMeusDocumentos + @"\ZALLENIX\" + CNPJ + @"\Backup_DataBase\" + NomeArquivo;
                string ArqZip = SharedVariables.apps.PathMeusDocumentos + @"\ZALLENIX\" + CNPJ + @"\Backup_DataBase\" + NomeArquivo + ".zip";

                EmailMarketing.ClassDropBox dropBox = new EmailMarketing.ClassDropBox();
                var client = await dropBox.Inicializa("/" + Aux.SemFormatacao(SharedVariables.apps.myCNPJ));

                //Cria a pasta Backup,caso nao exista 
                client = await dropBox.Inicializa("/" + Aux.SemFormatacao(SharedVariables.apps.myCNPJ)+"/Backup");

                //Lista as datas dos backups que ja estao na dropBox
                ListaData.Clear();
                // When ListDrop is null, no dates are collected and nothing is trimmed.
                ListFolderResult ListDrop = await dropBox.ListFolder(client, "/" + Aux.SemFormatacao(SharedVariables.apps.myCNPJ) + @"/Backup");
                if(ListDrop != null)
                {
                    var xLabel = ListDrop.Entries;
                    foreach (Metadata c in xLabel)
                    {
                        // Every entry is read as a backup name. The prefix and .zip are stripped
                        // and hyphens turned back into slashes so that Aux.ConverterParaData can
                        // parse the short date.
                        string Name = c.Name.Replace("ZALLENIX_", "").Replace(".zip", "").Replace("-","/");
                        ListaData.Add(Aux.ConverterParaData(Name));
                    }
                }

                //Verifica se na dropBox tem mais de 3 arquivos, se sim, deletar os mais antigos 
                if (ListaData != null && ListaData.Count > 3)
                {
                    // Sorted newest first, and everything after the third is removed: five dates
                    // keep the three newest and delete the two oldest. This runs before today's
                    // upload, so it counts only files already in Dropbox.
                    var ArqOrder = ListaData.OrderByDescending(x => x).ToList();

                    int count = 0;
                    foreach (DateTime c in ArqOrder)
                    {
                        count++;
                        if (count>3)
                        {
                            // Errors are swallowed per date, so one failed deletion does not stop
                            // the loop.
                            try
                            {
                                string CaminhoDel = SharedVariables.apps.PathMeusDocumentos + @"\ZALLENIX\" + CNPJ + @"\Backup_DataBase\";
                                string Arquivo = "ZALLENIX_" + c.ToShortDateString().Replace(@"/", @"-");
                                // Local copies are deleted only after Dropbox reports that the
                                // delete succeeded. The per-day folder is then removed
                                // recursively, along with anything still in it.
                                if (await dropBox.DeletarArqAsync(client, "/" + Aux.SemFormatacao(SharedVariables.apps.myCNPJ) + "/Backup/" + Arquivo + ".zip"))
                                {

                                    if (File.Exists(CaminhoDel + @"\" + Arquivo + @"\" + Arquivo+ ".zip"))
                                        File.Delete(CaminhoDel + @"\" + Arquivo + @"\" + Arquivo + ".zip");

                                    Thread.Sleep(500);

                                    if (Directory.Exists(CaminhoDel + @"\" + Arquivo))
                                        Directory.Delete(CaminhoDel + @"\" + Arquivo, true);
                                }
                            }
                            catch (Exception ex) { }
                        }
                    }
                }

                //Deletar os arquivos antigos
                ApagaBackupAnterior(ArqZip, CaminhoDump + @"\" + NomeArquivo + ".zip", DumpPg);


                //Gera o dump do banco de dados
                foreach (ListConfigRegionais c in appr.ListConfigSQLite.Where(x => x.preferencial.Equals("S")))
                {
                    // bp.PostgreSqlDump is called once for each preferred entry in
                    // appr.ListConfigSQLite, all with the same NomeArquivo.
                    bp.PostgreSqlDump(SharedVariables.apps.StrConn, CNPJ, c.IpServer, c.Porta, c.DatabaseName, c.User_Id, c.senha, NomeArquivo);

                }


                //Cria o arquivo ZIP 
                try
                {
                    Thread.Sleep(1000);

                    if (!File.Exists(ArqZip))
                    {
                        // ZipFile.CreateFromDirectory throws if CaminhoDump doesn't exist. That
                        // sends the run to the outer catch and skips the upload.
                        ZipFile.CreateFromDirectory(CaminhoDump, ArqZip);
                    }

                    Thread.Sleep(500);

                    try
                    {
                        // The raw dump is deleted once it is in the zip, and the zip is moved into
                        // CaminhoDump, which is where the upload reads it from.
                        if (File.Exists(DumpPg))
                            File.Delete(DumpPg);

                        if (File.Exists(ArqZip))
                            File.Move(ArqZip, CaminhoDump + @"\" + NomeArquivo + ".zip");
                    }
                    catch (Exception ex)
                    {
                        // A failure here is reported, but the upload below is still attempted.
                        email.EnviaErro("CriaBackup()", "Caminho= " + CaminhoDump + @"\" + NomeArquivo + ".zip" + "\r\n\r\n" + ex.ToString());
                    }


                    //Copia o arquivo para o dropBox
                    try
                    {
                        string De = CaminhoDump + "/";
                        string Para = "/" + Aux.SemFormatacao(SharedVariables.apps.myCNPJ) + "/Backup";
                        await dropBox.UploadFile(client, De, Para, NomeArquivo + ".zip");
                        // ultimo_backup is written only after UploadFile returns without throwing,
                        // and VerificaParaFazerBackup compares against this value on the next
                        // check.
                        await SQL.ExcSql(SharedVariables.apps.StrConn, "update aux_zallenix set ultimo_backup =" + Aux.FormatToDataSQL(DateTime.Now) + " WHERE id = '1'");

                    }
                    catch (Exception ex)
                    {
                        email.EnviaErro("CriaBackupDropBox()", ex.ToString());
                    }


                }
                catch (Exception ex)
                {
                    email.EnviaErro("CriaBackupDropBox()", ex.ToString());
                }
            }
            catch (Exception ex)
            {
                email.EnviaErro("CriaBackupDropBox()", ex.ToString());
            }

        }

        /// <summary>
        /// Does the same local steps as CriaBackupDropBox but without the Dropbox trimming or
        /// upload. The dump runs on the caller's thread, while the zipping and the mail run on
        /// another thread.
        /// </summary>
        public void CriaBackUpZip()
        {
            try
            {
                if (String.IsNullOrEmpty(SharedVariables.apps.myCNPJ))
                    return;

                string CNPJ = SharedVariables.apps.myCNPJ.Replace(@"/", "-");
                string NomeArquivo = "ZALLENIX_" + DateTime.Now.ToShortDateString().Replace(@"/", @"-");
                string DumpPg = SharedVariables.apps.PathMeusDocumentos + @"\ZALLENIX\" + CNPJ + @"\Backup_DataBase\" + NomeArquivo + @"\" + NomeArquivo + ".backup";
                string CaminhoDump = SharedVariables.apps.PathMeusDocumentos + @"\ZALLENIX\" + CNPJ + @"\Backup_DataBase\" + NomeArquivo;
                string ArqZip = SharedVariables.apps.PathMeusDocumentos + @"\ZALLENIX\" + CNPJ + @"\Backup_DataBase\" + NomeArquivo + ".zip";


                ApagaBackupAnterior(ArqZip, CaminhoDump + @"\" + NomeArquivo + ".zip", DumpPg);



                foreach (ListConfigRegionais i in appr.ListConfigSQLite.Where(x => x.preferencial.Equals("S")))
                {
                    bp.PostgreSqlDump(SharedVariables.apps.StrConn, CNPJ, i.IpServer, i.Porta, i.DatabaseName, i.User_Id, i.senha, NomeArquivo);
                }


                // myTask is never awaited, so the method returns right after the dump. The outer
                // catch sees only failures in path setup and the dump; later errors reach only the
                // inner catches.
                var myTask = Task.Run(() =>
                {

                    new Thread(() =>
                    {

                        try
                        {

                            Thread.Sleep(1000);

                            if (!File.Exists(ArqZip))
                            {
                                ZipFile.CreateFromDirectory(CaminhoDump, ArqZip);
                            }

                            Thread.Sleep(500);

                            try
                            {
                                if (File.Exists(DumpPg))
                                    File.Delete(DumpPg);

                                if (File.Exists(ArqZip))
                                    File.Move(ArqZip, CaminhoDump + @"\" + NomeArquivo + ".zip");
                            }
                            catch (Exception ex) { email.EnviaErro("CriaBackUpZip()", ex.ToString()); }

                            // This is the zip's path after the move. The mail is still sent if the
                            // move failed and was only reported.
                            EnviaPorEmailBancoDados(SharedVariables.apps.PathMeusDocumentos + @"\ZALLENIX\" + CNPJ + @"\Backup_DataBase\" + NomeArquivo + @"\" + NomeArquivo + ".zip");

                        }
                        catch (Exception ex)
                        {
                            email.EnviaErro("CriaBackUpZip()", ex.ToString());
                        }

                    }).Start();
                });
            }
            catch (Exception ex)
            {
                email.EnviaErro("CriaBackUpZip()", ex.ToString());
            }
        }

        /// <summary>
        /// Runs on its own thread and returns at once. Errors are swallowed, so nothing reports
        /// whether the mail went out.
        /// </summary>
        void EnviaPorEmailBancoDados(string fileName)
        {
            new Thread(() =>
            {
                // This is set from inside the thread, so once the thread is running it won't keep
                // the process alive.
                Thread.CurrentThread.IsBackground = true;

                try
                {
                    //template do email
                    string Corpo = SharedVariables.apps.myRazaoSocial + Environment.NewLine +
                                  " Versao Atual =" + SharedVariables.apps.appVersao + Environment.NewLine + " " + Environment.NewLine +
                                  " Usuario =" + SharedVariables.apps.NomeUser;

                    email.paramentrosMail("Banco de Dados ", "backup@erp-suporte.example", "", "Backup Banco de Dados", Corpo);
                    email.AddAnexoPath(fileName);
                    email.EnviarEmail();
                }
                catch (Exception ex)
                {
                    
                }

            }).Start();

        }

        /// <summary>
        /// Deletes the zip and the dump that an earlier backup of the same name left behind. A
        /// file that can't be deleted is left as it is.
        /// </summary>
        public static void ApagaBackupAnterior(string ArqZip, string ZipNaPasta, string DumpPg)
        {
            try
            {
                // One try covers all three deletions, so if one fails, the files after it are also
                // left in place.
                if (File.Exists(ArqZip))
                    File.Delete(ArqZip);

                if (File.Exists(ZipNaPasta))
                    File.Delete(ZipNaPasta);

                if (File.Exists(DumpPg))
                    File.Delete(DumpPg);
            }
            catch (Exception) { }
        }


    }
}
