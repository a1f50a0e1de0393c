// Stand-in for Plugin.Media's CrossMedia: the "user" picks or shoots the file the host named in NextFilePath (none means the user cancels).
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    /// <summary>
    /// Takes and picks photos and videos.
    /// </summary>
    public class CrossMedia
    {
        /// <summary>The shared instance.</summary>
        public static CrossMedia Current { get; } = new CrossMedia();

        /// <summary>The file the next pick or capture returns; null when the user cancels.</summary>
        public string NextFilePath { get; set; }

        /// <summary>Whether photos can be picked.</summary>
        public bool IsPickPhotoSupported => true;

        /// <summary>Whether photos can be taken.</summary>
        public bool IsTakePhotoSupported => true;

        /// <summary>Whether videos can be picked.</summary>
        public bool IsPickVideoSupported => true;

        /// <summary>Whether videos can be taken.</summary>
        public bool IsTakeVideoSupported => true;

        /// <summary>Prepares the plugin.</summary>
        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        /// <summary>Picks a photo.</summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Task.FromResult(Next());
        }

        /// <summary>Takes a photo.</summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(Next());
        }

        /// <summary>Picks a video.</summary>
        public Task<MediaFile> PickVideoAsync()
        {
            return Task.FromResult(Next());
        }

        /// <summary>Takes a video.</summary>
        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            return Task.FromResult(Next());
        }

        private MediaFile Next()
        {
            return NextFilePath == null ? null : new MediaFile(NextFilePath);
        }
    }
}
