using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GarmeRia.FileSystem.Common;

namespace GarmeRia.FileSystem.NetStandard
{
    /// <summary>
    /// The device's file system through System.IO: folders are full paths (usually under
    /// <see cref="GetAppDirectory"/>), text is UTF-8, and writes return the file's full path. The
    /// platform supplies its folders and bundled resources.
    /// </summary>
    public abstract class FileSystemMobileNetStandardBase : IFileSystemMobile
    {
        /// <inheritdoc/>
        public abstract string GetAppDirectory();

        /// <inheritdoc/>
        public abstract string GetPublicDirectory();

        /// <inheritdoc/>
        public abstract string GetBundledResourceUri();

        /// <inheritdoc/>
        public abstract byte[] ReadBundledResource(string file);

        /// <summary>The app's and the public folder, keyed "App" and "Public".</summary>
        public IEnumerable<DirectoryDesc> GetDirectoryDescriptions()
        {
            return new[] { new DirectoryDesc("App", GetAppDirectory()), new DirectoryDesc("Public", GetPublicDirectory()) };
        }

        /// <inheritdoc/>
        public string AppendFile(string folderPath, string fileName, string data)
        {
            return AppendFile(folderPath, fileName, Encoding.UTF8.GetBytes(data));
        }

        /// <summary>Adds <paramref name="data"/> at the end of the file, creating the folder and file if needed.</summary>
        public string AppendFile(string folderPath, string fileName, byte[] data)
        {
            CreateFolderPath(folderPath);
            var path = Path.Combine(folderPath, fileName);
            using (var stream = new FileStream(path, FileMode.Append, FileAccess.Write))
            {
                stream.Write(data, 0, data.Length);
            }

            return path;
        }

        /// <inheritdoc/>
        public Task<string> AppendFileAsync(string folderPath, string fileName, string data)
        {
            return Task.Run(() => AppendFile(folderPath, fileName, data));
        }

        /// <inheritdoc/>
        public Task<string> AppendFileAsync(string folderPath, string fileName, byte[] data)
        {
            return Task.Run(() => AppendFile(folderPath, fileName, data));
        }

        /// <summary>Adds a log entry at the end of the log file.</summary>
        public Task<string> AppendLogAsync(string folderPath, string fileName, string data)
        {
            return AppendFileAsync(folderPath, fileName, data);
        }

        /// <inheritdoc/>
        public bool CreateFolderPath(string folderPath)
        {
            Directory.CreateDirectory(folderPath);
            return true;
        }

        /// <inheritdoc/>
        public Task<bool> CreateFolderPathAsync(string folderPath)
        {
            return Task.FromResult(CreateFolderPath(folderPath));
        }

        /// <summary>Deletes the folder with everything in it; false when it does not exist.</summary>
        public bool DirectoryDelete(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                return false;
            }

            Directory.Delete(folderPath, true);
            return true;
        }

        /// <inheritdoc/>
        public Task<bool> DirectoryDeleteAsync(string folderPath)
        {
            return Task.Run(() => DirectoryDelete(folderPath));
        }

        /// <inheritdoc/>
        public bool DirectoryExists(string folderPath)
        {
            return Directory.Exists(folderPath);
        }

        /// <inheritdoc/>
        public void FileDelete(string folderPath, string fileName)
        {
            File.Delete(Path.Combine(folderPath, fileName));
        }

        /// <inheritdoc/>
        public bool FileExists(string folderPath, string fileName)
        {
            return File.Exists(Path.Combine(folderPath, fileName));
        }

        /// <summary>A stream reading the file; the caller disposes it.</summary>
        public FileStream GetFileReadStream(string folderPath, string fileName)
        {
            return File.OpenRead(Path.Combine(folderPath, fileName));
        }

        /// <summary>The full paths of the folder's sub-folders.</summary>
        public IEnumerable<string> GetFolderDirectories(string folderPath)
        {
            return Directory.Exists(folderPath) ? Directory.GetDirectories(folderPath) : Enumerable.Empty<string>();
        }

        /// <summary>The full paths of the folder's files.</summary>
        public IEnumerable<string> GetFolderFiles(string folderPath)
        {
            return Directory.Exists(folderPath) ? Directory.GetFiles(folderPath) : Enumerable.Empty<string>();
        }

        /// <inheritdoc/>
        public byte[] ReadFile(string folderPath, string fileName)
        {
            return File.ReadAllBytes(Path.Combine(folderPath, fileName));
        }

        /// <inheritdoc/>
        public Task<byte[]> ReadFileAsync(string folderPath, string fileName)
        {
            return File.ReadAllBytesAsync(Path.Combine(folderPath, fileName));
        }

        /// <summary>
        /// A resource embedded in one of the app's assemblies, by its manifest name (for example
        /// "CATI.Core.Resources.Embeded.Countries.countrycodes.json"); null when none holds it.
        /// </summary>
        public byte[] ReadEmbededResource(string resourcePath)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                using (var stream = assembly.GetManifestResourceStream(resourcePath))
                {
                    if (stream != null)
                    {
                        var data = new MemoryStream();
                        stream.CopyTo(data);
                        return data.ToArray();
                    }
                }
            }

            return null;
        }

        /// <inheritdoc/>
        public Task<byte[]> ReadEmbededResourceAsync(string resourcePath)
        {
            return Task.Run(() => ReadEmbededResource(resourcePath));
        }

        /// <inheritdoc/>
        public Task<byte[]> ReadBundledResourceAsync(string file)
        {
            return Task.Run(() => ReadBundledResource(file));
        }

        /// <inheritdoc/>
        public string WriteFile(string folderPath, string fileName, string data)
        {
            return WriteFile(folderPath, fileName, Encoding.UTF8.GetBytes(data));
        }

        /// <summary>Writes the file, replacing any old one and creating the folder if needed.</summary>
        public string WriteFile(string folderPath, string fileName, byte[] data)
        {
            CreateFolderPath(folderPath);
            var path = Path.Combine(folderPath, fileName);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <inheritdoc/>
        public string WriteFile(string folderPath, string fileName, Stream data)
        {
            CreateFolderPath(folderPath);
            var path = Path.Combine(folderPath, fileName);
            using (var file = File.Create(path))
            {
                data.CopyTo(file);
            }

            return path;
        }

        /// <inheritdoc/>
        public Task<string> WriteFileAsync(string folderPath, string fileName, string data)
        {
            return Task.Run(() => WriteFile(folderPath, fileName, data));
        }

        /// <inheritdoc/>
        public Task<string> WriteFileAsync(string folderPath, string fileName, byte[] data)
        {
            return Task.Run(() => WriteFile(folderPath, fileName, data));
        }

        /// <inheritdoc/>
        public Task<string> WriteFileAsync(string folderPath, string fileName, Stream data)
        {
            return Task.Run(() => WriteFile(folderPath, fileName, data));
        }

        /// <summary>Puts the files into a new zip archive in the folder (replacing an old one).</summary>
        public Task<bool> ZipFiles(string[] filesToZipFullPath, string outFolderPath, string outFileName)
        {
            return Task.Run(() =>
            {
                CreateFolderPath(outFolderPath);
                var zipPath = Path.Combine(outFolderPath, outFileName);
                File.Delete(zipPath);
                using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    foreach (var file in filesToZipFullPath)
                    {
                        zip.CreateEntryFromFile(file, Path.GetFileName(file));
                    }
                }

                return true;
            });
        }
    }
}
