/*
 * Copies a file through an encryptor: it reads the whole source, transforms it in memory and
 * writes the result to the destination. The encrypt and decrypt variants differ only in which
 * encryptor method they call.
 */
namespace GarmeRia.FileSystem.Common
{
    public static  class Extensions
    {
        /// <summary>
        /// Returns false without touching the destination when the source file is missing.
        /// Otherwise it deletes any existing destination, creates the destination folder if needed,
        /// and reports success only when WriteFileAsync returns a non-empty path.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> EncryptFileAsync(this IEncryptor encryptor,IFileSystemMobile fileSystem, string srcFolder, string srcFile, string destFolder, string destFile)
        {
            var encryptSuccess = false;
            if (fileSystem.FileExists(srcFolder, srcFile))
            {
                // The old destination is deleted before the read, so a read or transform that
                // fails after this point leaves no destination file.
                if (fileSystem.FileExists(destFolder, destFile))
                {
                    fileSystem.FileDelete(destFolder, destFile);
                }

                if (!fileSystem.DirectoryExists(destFolder))
                {
                    fileSystem.CreateFolderPath(destFolder);
                }

                var sourceData = await fileSystem.ReadFileAsync(srcFolder, srcFile);
                var encryptData = encryptor.Encrypt(sourceData);
                var newDestFile = await fileSystem.WriteFileAsync(destFolder, destFile, encryptData);
                encryptSuccess = !string.IsNullOrEmpty(newDestFile);
            }

            return encryptSuccess;
        }

        public static async System.Threading.Tasks.Task<bool> DecryptFileAsync(this IEncryptor encryptor, IFileSystemMobile fileSystem, string srcFolder, string srcFile, string destFolder, string destFile)
        {
            var decryptSuccess = false;
            if (fileSystem.FileExists(srcFolder, srcFile))
            {
                if (fileSystem.FileExists(destFolder, destFile))
                {
                    fileSystem.FileDelete(destFolder, destFile);
                }

                if (!fileSystem.DirectoryExists(destFolder))
                {
                    fileSystem.CreateFolderPath(destFolder);
                }

                var sourceData = await fileSystem.ReadFileAsync(srcFolder, srcFile);
                // Exceptions from Decrypt, such as a padding error from a wrong key, propagate to
                // the caller instead of producing false.
                var encryptData = encryptor.Decrypt(sourceData);
                var newDestFile = await fileSystem.WriteFileAsync(destFolder, destFile, encryptData);
                decryptSuccess = !string.IsNullOrEmpty(newDestFile);
            }

            return decryptSuccess;
        }
    }
}
