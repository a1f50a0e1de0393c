/*
 * Abstraction over a device file system, addressed by folder path plus file name, with synchronous
 * and asynchronous forms of most operations. Besides files and folders, it exposes app, public and
 * bundled-resource locations, embedded and bundled resource reads, and zipping. The encrypt and
 * decrypt extensions and the file logger in this library depend only on this contract.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GarmeRia.FileSystem.Common
{
    public interface IFileSystemMobile
    {
        string GetAppDirectory();
        string GetPublicDirectory();
        string GetBundledResourceUri();

        IEnumerable<DirectoryDesc> GetDirectoryDescriptions();

        #region Files

        string AppendFile(string folderPath, string fileName, string data);
        string AppendFile(string folderPath, string fileName, byte[] data);
        Task<string> AppendFileAsync(string folderPath, string fileName, string data);
        Task<string> AppendFileAsync(string folderPath, string fileName, byte[] data);

        /// <summary>
        /// The file logger appends its batches through this, into the folder returned by
        /// GetAppDirectory.
        /// </summary>
        Task<string> AppendLogAsync(string folderPath, string fileName, string data);

        /// <summary>
        /// The extensions call this when DirectoryExists reports false, and they ignore the
        /// returned flag.
        /// </summary>
        bool CreateFolderPath(string folderPath);
        Task<bool> CreateFolderPathAsync(string folderPath);

        bool DirectoryDelete(string folderPath);
        Task<bool> DirectoryDeleteAsync(string folderPath);
        bool DirectoryExists(string folderPath);

        void FileDelete(string folderPath, string fileName);
        bool FileExists(string folderPath, string fileName);

        FileStream GetFileReadStream(string folderPath, string fileName);
        IEnumerable<string> GetFolderDirectories(string folderPath);
        IEnumerable<string> GetFolderFiles(string folderPath);

        byte[] ReadFile(string folderPath, string fileName);
        Task<byte[]> ReadFileAsync(string folderPath, string fileName);

        byte[] ReadEmbededResource(string resourcePath);

        Task<byte[]> ReadEmbededResourceAsync(string resourcePath);

        byte[] ReadBundledResource(string file);

        Task<byte[]> ReadBundledResourceAsync(string file);

        string WriteFile(string folderPath, string fileName, string data);
        string WriteFile(string folderPath, string fileName, byte[] data);
        string WriteFile(string folderPath, string fileName, Stream data);

        Task<string> WriteFileAsync(string folderPath, string fileName, string data);
        /// <summary>
        /// The extensions treat a null or empty string returned here as a failed write.
        /// </summary>
        Task<string> WriteFileAsync(string folderPath, string fileName, byte[] data);
        Task<string> WriteFileAsync(string folderPath, string fileName, Stream data);

        #endregion

        

        Task<bool> ZipFiles(string[] filesToZipFullPath, string outFolderPath, string outFileName);
    }
}
