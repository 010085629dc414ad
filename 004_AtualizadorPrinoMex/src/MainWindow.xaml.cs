/*
 * Unpacks an update package named PrinoMex.zip from C:\PrinoMex\ into that same folder, then ends
 * its own process. The constructor first removes a nested C:\PrinoMex\PrinoMex folder if one
 * exists, places a desktop shortcut in that case, and starts a ten-second timer. On the tick, each
 * archive entry whose resolved target stays inside the base folder is extracted with overwrite.
 * The package is deleted unless a file failed to extract. The process is then killed, whether or
 * not a package was found or an error occurred.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using static System.Net.WebRequestMethods;

namespace AtualizadorPrinoMex
{
    public partial class MainWindow : Window
    {
        App app = Application.Current as App;
        DispatcherTimer dispatcherTimer = new DispatcherTimer();
        string Atualizar = "";
        public MainWindow()
        {
            InitializeComponent();
            this.dispatcherTimer.Tick += dispatcherTimer_Tick;
            // The first tick comes ten seconds after start, and the handler stops the timer at
            // once, so extraction runs a single time.
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 10);
            this.dispatcherTimer.Start();
            ProgressBar.Visibility = Visibility.Visible;
            // This runs before the first tick, so the nested folder is gone before the package is
            // unpacked.
            DeletaPastaErrada();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every close request is cancelled, so the window ends only through the Kill at the
            // end of the tick handler.
            e.Cancel = true;
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            this.dispatcherTimer.Stop();
           
            string delFile = "";
            bool falhouExtracao = false;
            string pathSaida = "";
            pathSaida = "C:\\PrinoMex\\";
            try
            {
                // The trailing separator keeps the prefix test exact: "C:\PrinoMex2\a.dll" does
                // not start with "C:\PrinoMex\", so a sibling folder never counts as inside.
                string basePath = System.IO.Path.GetFullPath(pathSaida);
                if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    basePath += System.IO.Path.DirectorySeparatorChar;
                DirectoryInfo directory = new DirectoryInfo(pathSaida);
                foreach (FileInfo file in directory.GetFiles())
                {
                    if (file.Name.Equals("PrinoMex.zip"))
                    {
                        using (ZipArchive archive = ZipFile.OpenRead(file.FullName))
                        {
                            foreach (ZipArchiveEntry entry in archive.Entries)
                            {
                                string destinationDir = "";
                                try
                                {
                                    // GetFullPath resolves ".." segments, so an entry named
                                    // "..\x.dll" becomes "C:\x.dll", fails the check and is
                                    // skipped.
                                    string destinationFile = System.IO.Path.GetFullPath(System.IO.Path.Combine(pathSaida, entry.FullName));
                                    if (!EstaDentro(basePath, destinationFile))
                                        continue;

                                    // Removing the entry's Name from FullName leaves its folder
                                    // part, for example "bin/a.dll" gives "bin/".
                                    string folder = entry.FullName.Replace(entry.Name, "");
                                    if (!string.IsNullOrEmpty(folder))
                                    {
                                        destinationDir = pathSaida + folder;
                                        if (!EstaDentro(basePath, System.IO.Path.GetFullPath(destinationDir)))
                                            continue;
                                    }

                                    // destinationDir stays empty for entries at the archive root,
                                    // so no folder is created for them.
                                    if (!Directory.Exists(destinationDir) && !string.IsNullOrEmpty(destinationDir))
                                    {
                                        Directory.CreateDirectory(destinationDir);
                                    }

                                    entry.ExtractToFile(destinationFile, true);
                                }
                                catch (Exception)
                                {
                                    // A folder entry (empty Name) throws in Replace above and has no file
                                    // to write. A file that could not be written keeps the package.
                                    if (!string.IsNullOrEmpty(entry.Name))
                                        falhouExtracao = true;
                                }

                            }
                        }
                        delFile = file.FullName;
                    }
                }
                // The package is deleted only after the archive has been closed by the using
                // block, since an open archive keeps the file locked. It is kept when a file could
                // not be written, so the next run of the updater unpacks it again.
                if (!String.IsNullOrEmpty(delFile) && !falhouExtracao)
                    System.IO.File.Delete(delFile);
            }
            catch (Exception)
            {
            }
            Process.GetCurrentProcess().Kill();
        }

        private static bool EstaDentro(string basePath, string caminho)
        {
            // The test is case-insensitive because Windows paths are.
            return caminho.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void DeletaPastaErrada()
        {
            try
            {
                // The recursive delete removes the folder with all its contents. The shortcut is
                // created only when this delete did not throw.
                if (Directory.Exists("C:\\PrinoMex\\PrinoMex"))
                {
                    Directory.Delete("C:\\PrinoMex\\PrinoMex", true);
                    CreateShortcut();
                }
            }
            catch (Exception)
            {
            }
        }

        private void CreateShortcut()
        {
            // Any failure while building or saving the shortcut is ignored and simply leaves no
            // shortcut.
            try
            {
                // SpecialFolders.Item takes its key as a ref object, so the folder name is held in
                // an object variable.
                object shDesktop = "Desktop";
                IWshRuntimeLibrary.WshShell ws = new IWshRuntimeLibrary.WshShell();
                string path = (string)ws.SpecialFolders.Item(ref shDesktop) + "\\PrinoMex.lnk";
                IWshRuntimeLibrary.IWshShortcut shortcutObj = (IWshRuntimeLibrary.IWshShortcut)ws.CreateShortcut(path);
                shortcutObj.Description = "PrinoMex";
                shortcutObj.TargetPath = "PrinoMex\\PrinoMex_Client.exe";
                shortcutObj.Save();
            }
            catch (Exception)
            {
            }
        }
    }
}
