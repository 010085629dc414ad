// Stand-in for the Dropbox .NET SDK (Dropbox.Api.Files): file metadata and the file routes. A stand-in that
// reaches no server (see DropboxClient.cs).
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Dropbox.Api.Files
{
    /// <summary>A file or folder in the account.</summary>
    public class Metadata
    {
        public Metadata(string name, string pathDisplay)
        {
            Name = name;
            PathDisplay = pathDisplay;
        }

        public string Name { get; private set; }
        public string PathDisplay { get; private set; }
    }

    public class FileMetadata : Metadata
    {
        public FileMetadata(string name, string pathDisplay) : base(name, pathDisplay) { }
    }

    public class FolderMetadata : Metadata
    {
        public FolderMetadata(string name, string pathDisplay) : base(name, pathDisplay) { }
    }

    public class ListFolderResult
    {
        public ListFolderResult(IList<Metadata> entries)
        {
            Entries = entries;
        }

        public IList<Metadata> Entries { get; private set; }
    }

    public class DeleteResult
    {
        public DeleteResult(Metadata metadata)
        {
            Metadata = metadata;
        }

        public Metadata Metadata { get; private set; }
    }

    public class CreateFolderResult
    {
        public CreateFolderResult(FolderMetadata metadata)
        {
            Metadata = metadata;
        }

        public FolderMetadata Metadata { get; private set; }
    }
}

namespace Dropbox.Api.Files.Routes
{
    public class FilesUserRoutes
    {
        /// <summary>Lists the folder; the stand-in's folders hold no files.</summary>
        public Task<ListFolderResult> ListFolderAsync(string path)
        {
            return Task.FromResult(new ListFolderResult(new List<Metadata>()));
        }

        /// <summary>Would upload body to path; the stand-in stores nothing.</summary>
        public Task<FileMetadata> UploadAsync(string path, Stream body = null)
        {
            return Task.FromResult(new FileMetadata(NameOf(path), path));
        }

        /// <summary>Would delete the file or folder at path; the stand-in changes nothing.</summary>
        public Task<DeleteResult> DeleteV2Async(string path)
        {
            return Task.FromResult(new DeleteResult(new FileMetadata(NameOf(path), path)));
        }

        /// <summary>Would create the folder at path; the stand-in changes nothing.</summary>
        public Task<CreateFolderResult> CreateFolderV2Async(string path)
        {
            return Task.FromResult(new CreateFolderResult(new FolderMetadata(NameOf(path), path)));
        }

        private static string NameOf(string path)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            int slash = path.LastIndexOf('/');
            return slash < 0 ? path : path.Substring(slash + 1);
        }
    }
}
