// Stand-in for the isolated storage of Xamarin.Forms.Platform.Android: files under one folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The app's private files, kept under a folder.
    /// </summary>
    public class IsolatedStorageFolder : IIsolatedStorageFile
    {
        private readonly string _root;

        /// <summary>Storage under a folder.</summary>
        public IsolatedStorageFolder(string root)
        {
            _root = root;
            // The store is a folder that the host picks and creates here, whereas the
            // Xamarin.Forms Android platform gets its user store from System.IO.IsolatedStorage.
            Directory.CreateDirectory(root);
        }

        /// <inheritdoc />
        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Full(path)));
        }

        /// <inheritdoc />
        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Full(path)));
        }

        /// <inheritdoc />
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        }

        /// <inheritdoc />
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(File.Open(Full(path), mode, access));
        }

        /// <inheritdoc />
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
        }

        private string Full(string path)
        {
            return Path.Combine(_root, path);
        }
    }
}
