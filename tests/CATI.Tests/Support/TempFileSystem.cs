/*
 * Gives code under test a real file system rooted at its own temporary folder: the constructor
 * creates the folder, GetAppDirectory hands out its path so callers build their folder paths under
 * it, and Dispose deletes it with everything inside. The working members call System.IO directly,
 * joining folder and file name with Path.Combine. Every other member throws NotSupportedException,
 * so a test fails at once when the code reaches for one of them. Used in a using statement, the
 * folder goes when the test ends, even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GarmeRia.FileSystem.Common;

namespace CATI.Tests.Support
{
    /// <summary>
    /// The device's file system for a test: a fresh temporary app directory. Only the members the
    /// survey package uses work; the others throw.
    /// </summary>
    public class TempFileSystem : IFileSystemMobile, IDisposable
    {
        /// <summary>
        /// A new GUID in "N" form (32 hex digits, no hyphens) for each instance, e.g. "cati-"
        /// followed by 32 hex digits, so tests never share a folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "cati-" + Guid.NewGuid().ToString("N"));

        /// <summary>Creates the directory.</summary>
        public TempFileSystem() => Directory.CreateDirectory(_root);

        /// <summary>Deletes the directory.</summary>
        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// The root itself; the tests write files straight into it and pass it as the folder path
        /// to the survey code.
        /// </summary>
        public string GetAppDirectory() => _root;
        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders and does not fail when the
        /// folder already exists, so this returns true in both cases.
        /// </summary>
        public bool CreateFolderPath(string folderPath) => Directory.CreateDirectory(folderPath).Exists;
        /// <summary>
        /// File.Exists returns false rather than throwing when the folder is missing or the path is
        /// invalid.
        /// </summary>
        public bool FileExists(string folderPath, string fileName) => File.Exists(Path.Combine(folderPath, fileName));
        /// <summary>
        /// File.Delete does nothing when only the file is absent, but it throws
        /// DirectoryNotFoundException when the folder itself is missing.
        /// </summary>
        public void FileDelete(string folderPath, string fileName) => File.Delete(Path.Combine(folderPath, fileName));
        /// <summary>
        /// A missing file fails with FileNotFoundException.
        /// </summary>
        public Task<byte[]> ReadFileAsync(string folderPath, string fileName) => File.ReadAllBytesAsync(Path.Combine(folderPath, fileName));
        /// <summary>
        /// Overwrites any existing file and writes the text as UTF-8 without a byte-order mark.
        /// </summary>
        public async Task<string> WriteFileAsync(string folderPath, string fileName, string data)
        {
            await File.WriteAllTextAsync(Path.Combine(folderPath, fileName), data);
            // Returns the same combined path that was written, which callers can keep as the
            // file's full path.
            return Path.Combine(folderPath, fileName);
        }
        /// <summary>
        /// The recursive delete runs synchronously and the task is already complete on return. A
        /// missing folder throws DirectoryNotFoundException instead of giving false.
        /// </summary>
        public Task<bool> DirectoryDeleteAsync(string folderPath)
        {
            Directory.Delete(folderPath, true);
            return Task.FromResult(true);
        }

        /// <summary>
        /// From here on, every member throws.
        /// </summary>
        public string GetPublicDirectory() => throw new NotSupportedException();
        public string GetBundledResourceUri() => throw new NotSupportedException();
        public IEnumerable<DirectoryDesc> GetDirectoryDescriptions() => throw new NotSupportedException();
        public string AppendFile(string folderPath, string fileName, string data) => throw new NotSupportedException();
        public string AppendFile(string folderPath, string fileName, byte[] data) => throw new NotSupportedException();
        public Task<string> AppendFileAsync(string folderPath, string fileName, string data) => throw new NotSupportedException();
        public Task<string> AppendFileAsync(string folderPath, string fileName, byte[] data) => throw new NotSupportedException();
        public Task<string> AppendLogAsync(string folderPath, string fileName, string data) => throw new NotSupportedException();
        public Task<bool> CreateFolderPathAsync(string folderPath) => throw new NotSupportedException();
        public bool DirectoryDelete(string folderPath) => throw new NotSupportedException();
        public bool DirectoryExists(string folderPath) => throw new NotSupportedException();
        public FileStream GetFileReadStream(string folderPath, string fileName) => throw new NotSupportedException();
        public IEnumerable<string> GetFolderDirectories(string folderPath) => throw new NotSupportedException();
        public IEnumerable<string> GetFolderFiles(string folderPath) => throw new NotSupportedException();
        public byte[] ReadFile(string folderPath, string fileName) => throw new NotSupportedException();
        public byte[] ReadEmbededResource(string resourcePath) => throw new NotSupportedException();
        public Task<byte[]> ReadEmbededResourceAsync(string resourcePath) => throw new NotSupportedException();
        public byte[] ReadBundledResource(string file) => throw new NotSupportedException();
        public Task<byte[]> ReadBundledResourceAsync(string file) => throw new NotSupportedException();
        public string WriteFile(string folderPath, string fileName, string data) => throw new NotSupportedException();
        public string WriteFile(string folderPath, string fileName, byte[] data) => throw new NotSupportedException();
        public string WriteFile(string folderPath, string fileName, Stream data) => throw new NotSupportedException();
        public Task<string> WriteFileAsync(string folderPath, string fileName, byte[] data) => throw new NotSupportedException();
        public Task<string> WriteFileAsync(string folderPath, string fileName, Stream data) => throw new NotSupportedException();
        public Task<bool> ZipFiles(string[] filesToZipFullPath, string outFolderPath, string outFileName) => throw new NotSupportedException();
    }
}
