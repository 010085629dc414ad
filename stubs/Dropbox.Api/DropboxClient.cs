// Stand-in for the Dropbox .NET SDK (Dropbox.Api). Dropbox is an outside server, not rebuilt here: this plain
// stand-in reaches no server. Uploads store nothing, folder listings hold no files, deletes and folder creation
// change nothing, and a shared link has an empty address.
// The types the code names (DropboxClient, Files.ListFolderResult.Entries, Files.Metadata.Name) are written from
// 002_EvreVik's callers (BancoDados/ClassBackUp.cs, promocoes.xaml.cs); the routes (Files: list, upload, delete,
// create folder; Sharing: create shared link) are the calls the backup and e-mail-marketing helper class
// (EmailMarketing.ClassDropBox: Inicializa, UploadByteArray, UploadFile, ListFolder, DeletarArqAsync, Run) needs,
// named as the SDK's documentation names them.
using System;
using Dropbox.Api.Files.Routes;
using Dropbox.Api.Sharing.Routes;

namespace Dropbox.Api
{
    public class DropboxClient : IDisposable
    {
        private readonly string oauth2AccessToken;

        public DropboxClient(string oauth2AccessToken)
        {
            this.oauth2AccessToken = oauth2AccessToken;
            Files = new FilesUserRoutes();
            Sharing = new SharingUserRoutes();
        }

        public FilesUserRoutes Files { get; private set; }

        public SharingUserRoutes Sharing { get; private set; }

        public void Dispose()
        {
        }
    }
}
