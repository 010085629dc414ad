// Stand-in for the Dropbox .NET SDK (Dropbox.Api.Sharing): shared links. A stand-in that reaches no server
// (see DropboxClient.cs): a link it makes has an empty address.
using System.Threading.Tasks;

namespace Dropbox.Api.Sharing
{
    public class SharedLinkMetadata
    {
        public SharedLinkMetadata(string url, string name)
        {
            Url = url;
            Name = name;
        }

        public string Url { get; private set; }
        public string Name { get; private set; }
    }
}

namespace Dropbox.Api.Sharing.Routes
{
    public class SharingUserRoutes
    {
        /// <summary>Would make a shared link to path; the stand-in's link has an empty address.</summary>
        public Task<SharedLinkMetadata> CreateSharedLinkWithSettingsAsync(string path)
        {
            return Task.FromResult(new SharedLinkMetadata(string.Empty, path));
        }
    }
}
