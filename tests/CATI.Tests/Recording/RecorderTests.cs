/*
 * Records a short call through RecorderBuilder and then encrypts and decrypts the file with
 * EncryptorTripleDes. Both run on a DispatchProxy version of IFileSystemMobile that turns their
 * file-system calls into System.IO calls on a temp folder. The recorder's output path, MIME type
 * and size range are checked, and then the decrypted bytes are compared with the recording.
 */
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using com.garmeria.quaviviointerviewer;
using GarmeRia.AudioRecording.Services;
using GarmeRia.FileSystem.Common;
using Xunit;

namespace CATI.Tests.Recording
{
    /// <summary>
    /// A call recorded on the device's recorder with the app's configs, then encrypted to .enc as
    /// the interview page does before queueing it.
    /// </summary>
    public class RecorderTests
    {
        /// <summary>The file-system calls the recorder and the encryptor make, on the disk.</summary>
        public class DiskFileSystem : DispatchProxy
        {
            /// <summary>
            /// Dispatches on the method name alone. Arguments are taken as folder, file name, and
            /// for writes the bytes. Any other member throws NotSupportedException, so an
            /// unexpected call fails the test.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] a)
            {
                switch (method.Name)
                {
                    case nameof(IFileSystemMobile.DirectoryExists): return Directory.Exists((string)a[0]);
                    case nameof(IFileSystemMobile.CreateFolderPath): return Directory.CreateDirectory((string)a[0]).Exists;
                    case nameof(IFileSystemMobile.FileExists): return File.Exists(Path.Combine((string)a[0], (string)a[1]));
                    case nameof(IFileSystemMobile.FileDelete): File.Delete(Path.Combine((string)a[0], (string)a[1])); return null;
                    case nameof(IFileSystemMobile.ReadFileAsync): return File.ReadAllBytesAsync(Path.Combine((string)a[0], (string)a[1]));
                    case nameof(IFileSystemMobile.WriteFileAsync):
                        var path = Path.Combine((string)a[0], (string)a[1]);
                        File.WriteAllBytes(path, (byte[])a[2]);
                        // The write result is the full path the bytes went to.
                        return Task.FromResult(path);
                    default: throw new System.NotSupportedException(method.Name);
                }
            }
        }

        [Fact]
        public async Task RecordedCallIsWrittenWithTheDeviceFormatAndEncrypted()
        {
            var fileSystem = DispatchProxy.Create<IFileSystemMobile, DiskFileSystem>();
            var folder = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Calls");
            var builder = new RecorderBuilder(fileSystem, new CatiAudioRecordingConfig());
            builder.UpdateDeviceConfig(new DeviceRecordingConfig());
            var recorder = builder.Build();

            // Stop before any Start returns null.
            Assert.Null(recorder.Stop());
            // The path has no extension; the recorder adds .3gp to it, as the assertion below
            // shows.
            Assert.True(recorder.Start(Path.Combine(folder, "call-42-007")));
            // A little over the 300 ms the size is checked for: a timer may end a millisecond early.
            await Task.Delay(320);
            var written = recorder.Stop();

            Assert.Equal(Path.Combine(folder, "call-42-007.3gp"), written);
            Assert.Equal("audio/3gpp", recorder.GetMemeType());
            Assert.False(recorder.IsRecording);
            // Bounds for about 320 ms of audio: at least 44 + 1600 = 1644 bytes and at most 44 +
            // 32000 = 32044 bytes.
            Assert.InRange(new FileInfo(written).Length, 44 + 16000 / 10, 44 + 16000 * 2);

            // Triple DES takes a 24-byte key and an 8-byte IV, so these strings have exactly those
            // lengths.
            var encryptor = new EncryptorTripleDes("REPLACE_WITH_24CHAR_KEY_", "IV_8CHRS");
            Assert.True(await encryptor.EncryptFileAsync(fileSystem, folder, "call-42-007.3gp", folder, "call-42-007.3gp.enc"));
            // A round trip: the .enc file decrypts to exactly the recorded bytes.
            Assert.Equal(File.ReadAllBytes(written), encryptor.Decrypt(File.ReadAllBytes(written + ".enc")));
        }
    }
}
