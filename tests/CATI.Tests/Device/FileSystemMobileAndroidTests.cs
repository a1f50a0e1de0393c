/*
 * Runs the Android file system wrapper end to end in a uniquely named folder under the app
 * directory. It covers an async write that returns the full path, reading back as UTF-8 bytes, a
 * sync write plus an append, a listing, and deleting a file and then the folder. The finally block
 * removes the GUID parent, which DirectoryDeleteAsync on the inner Calls folder leaves in place.
 * It also cleans up when an assertion fails partway.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GarmeRia.FileSystem.NetStandardAndroid;
using Xunit;

namespace CATI.Tests.Devices
{
    /// <summary>
    /// The app keeps its data in files under its own folder through
    /// <see cref="FileSystemMobileAndroid"/>: what is written reads back, appends add to the end,
    /// and deleted files and folders are gone.
    /// </summary>
    public class FileSystemMobileAndroidTests
    {
        [Fact]
        public async Task WritesReadsAppendsAndDeletesUnderAppFolder()
        {
            var fileSystem = new FileSystemMobileAndroid();
            // Nothing creates this two-level folder beforehand, so the first write must create it.
            var folder = Path.Combine(fileSystem.GetAppDirectory(), "cati-tests-" + Guid.NewGuid().ToString("N"), "Calls");

            try
            {
                var path = await fileSystem.WriteFileAsync(folder, "record.config", "{\"rate\":1}");
                Assert.Equal(Path.Combine(folder, "record.config"), path);
                Assert.True(fileSystem.FileExists(folder, "record.config"));
                Assert.Equal("{\"rate\":1}", System.Text.Encoding.UTF8.GetString(await fileSystem.ReadFileAsync(folder, "record.config")));

                fileSystem.WriteFile(folder, "transfer.log", "a");
                await fileSystem.AppendLogAsync(folder, "transfer.log", "b");
                // "ab" shows that the append adds text with no separator or newline.
                Assert.Equal("ab", System.Text.Encoding.UTF8.GetString(fileSystem.ReadFile(folder, "transfer.log")));
                // Two entries: record.config and transfer.log.
                Assert.Equal(2, new System.Collections.Generic.List<string>(fileSystem.GetFolderFiles(folder)).Count);

                fileSystem.FileDelete(folder, "record.config");
                Assert.False(fileSystem.FileExists(folder, "record.config"));
                // transfer.log is still inside, so the folder is deleted with its contents and the
                // call reports true.
                Assert.True(await fileSystem.DirectoryDeleteAsync(folder));
                Assert.False(fileSystem.DirectoryExists(folder));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }
    }
}
