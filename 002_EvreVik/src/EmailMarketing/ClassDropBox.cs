using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Dropbox.Api;
using Dropbox.Api.Files;
using ViewModel;

namespace EvreVik.EmailMarketing
{
    /// <summary>
    /// The program's Dropbox folder (one per company, named from myCNPJ without formatting):
    /// database backups go under Backup, and the e-mail marketing page, logo and product photos
    /// are uploaded there and shared by link. The account is the one of App.TokenDropBox.
    /// </summary>
    public class ClassDropBox
    {
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Opens the client and creates the folder Pasta when it is not there yet.
        /// </summary>
        public async Task<DropboxClient> Inicializa(string Pasta)
        {
            App app = Application.Current as App;
            DropboxClient client = new DropboxClient(app.TokenDropBox);
            try
            {
                await client.Files.CreateFolderV2Async(Pasta);
            }
            catch (Exception)
            {
                // The folder already exists.
            }
            return client;
        }

        /// <summary>
        /// The entries of the folder Pasta, or null when it can't be listed.
        /// </summary>
        public async Task<ListFolderResult> ListFolder(DropboxClient client, string Pasta)
        {
            try
            {
                return await client.Files.ListFolderAsync(Pasta);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Deletes the file at Caminho. True when it was deleted.
        /// </summary>
        public async Task<bool> DeletarArqAsync(DropboxClient client, string Caminho)
        {
            try
            {
                await client.Files.DeleteV2Async(Caminho);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Uploads the local file De + NomeArquivo to the folder Para under the same name.
        /// </summary>
        public async Task UploadFile(DropboxClient client, string De, string Para, string NomeArquivo)
        {
            using (FileStream fs = File.OpenRead(Path.Combine(De, NomeArquivo)))
            {
                await client.Files.UploadAsync(Para + "/" + NomeArquivo, fs);
            }
        }

        /// <summary>
        /// Uploads Conteudo as Pasta/NomeArquivo and returns a shared link to it that serves the
        /// file itself (raw=1), so an e-mail can show it as an image. Empty content or a failure
        /// gives "".
        /// </summary>
        public async Task<string> UploadByteArray(DropboxClient client, string Pasta, string NomeArquivo, byte[] Conteudo)
        {
            if (Conteudo == null || Conteudo.Length == 0)
                return "";
            try
            {
                string Caminho = Pasta + "/" + NomeArquivo;
                using (MemoryStream ms = new MemoryStream(Conteudo))
                {
                    await client.Files.UploadAsync(Caminho, ms);
                }
                return await Link(client, Caminho, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return "";
        }

        /// <summary>
        /// Uploads the e-mail marketing page (HTML text) to the company folder and returns its
        /// shared link, as raw=1 when Raw is set. A failure gives "".
        /// </summary>
        public async Task<string> Run(string HTML, bool Raw)
        {
            try
            {
                string Pasta = "/" + Aux.SemFormatacao(SharedVariables.apps.myCNPJ);
                DropboxClient client = await Inicializa(Pasta);
                string Caminho = Pasta + "/EmailMarketing_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".html";
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(HTML ?? "")))
                {
                    await client.Files.UploadAsync(Caminho, ms);
                }
                return await Link(client, Caminho, Raw);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return "";
        }

        private async Task<string> Link(DropboxClient client, string Caminho, bool Raw)
        {
            var shared = await client.Sharing.CreateSharedLinkWithSettingsAsync(Caminho);
            string url = shared.Url ?? "";
            return Raw ? url.Replace("dl=0", "raw=1") : url;
        }
    }
}
