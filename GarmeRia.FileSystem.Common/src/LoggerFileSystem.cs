/*
 * Writes log lines to a file through the file system abstraction and batches them in the
 * background. Each write call stamps a line with the UTC time, adds it to a static queue, and
 * starts a writer task if none is running. The writer drains the whole queue into one string and
 * appends it with AppendLogAsync in the app directory. The queue, the file system and the writer
 * task are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using GarmeRia.Core.Services;

namespace GarmeRia.FileSystem.Common
{
    public class LoggerFileSystem : ILogger
    {
        public void SetFile(string fileName)
        {
            this._fileName = fileName;
        }
        public const string DEFAULT_FILENAME = "App.log";
        /// <summary>
        /// The file name belongs to each instance, but the writer is shared, so a batch goes to the
        /// file name of the instance whose Log call started that write.
        /// </summary>
        protected string _fileName = DEFAULT_FILENAME;
        public LoggerFileSystem (IFileSystemMobile fileSystem)
        {
            // The field is static, so each new instance replaces the file system that every
            // instance uses.
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        private static IFileSystemMobile _fileSystem;

        private static List<string> _queue = new List<string>();
        private static Task _writeTask = null;
        private static object _writeTaskLock = new object();

        public void Write(LogSeverity severity, string message, Exception ex = null, IDictionary<string, object> extra = null)
        {
            try
            {
                // Catching everything here means a logging failure never throws into the caller.
                var data = $"{GetDateTime()} {severity.GetMessage(message, ex, extra)}\n";
                Log(data);
            }
            catch
            {
                //ignore
            }
        }

        public void WriteFormatted(LogSeverity severity, string format, params object[] args)
        {
            try
            {
                var data = $"{GetDateTime()} {severity.GetMessgeFormatted(format, args)}\n";
                Log(data);
            }
            catch
            {
                //ignore
            }
        }

        private string GetDateTime()
        {
            var now = DateTime.UtcNow;
            // The short date and time formats follow the current culture, so the format of the
            // stamp depends on the locale.
            var date = now.ToShortDateString();
            var time = now.ToShortTimeString();
            return date + " " + time + " UTC";
        }

        private void Log(string msg)
        {
            try
            {
                lock (_queue)
                {
                    _queue.Add(msg);
                }
                // The unlocked test skips the lock in the common case. The retest inside the lock
                // stops two threads from each starting a writer.
                if (_writeTask == null)
                {
                    lock (_writeTaskLock)
                    {
                        if (_writeTask == null)
                        {
                            _writeTask = WriteData();
                        }
                    }
                    Task.WhenAll(_writeTask).ContinueWith((_) =>
                    {
                        lock (_writeTaskLock)
                        {
                            _writeTask = null;
                        }
                    });
                }

            }
            catch (Exception)
            {
                Console.WriteLine("!!!! Starting Queue Error !!!! ");
            }


        }

        private async Task WriteData()
        {
            try
            {
                StringBuilder dataToAppend = new StringBuilder();
                // Each entry already ends in a newline and another newline is added between
                // entries, so "a\n" and "b\n" become "a\n\nb\n". Entries queued after this drain
                // wait until a later Log call starts another write.
                lock (_queue)
                {
                    while (_queue.Count > 0)
                    {
                        dataToAppend.Append(_queue[0]);
                        _queue.RemoveAt(0);
                        if (_queue.Count > 0)
                        {
                            dataToAppend.Append("\n");
                        }
                    }
                }

                var formattedData = dataToAppend.ToString();
                var folderPath = _fileSystem.GetAppDirectory();
                await _fileSystem.AppendLogAsync(folderPath, _fileName, formattedData);
            }
            catch (Exception)
            {

                Console.WriteLine($"!!!! Writting Error !!!!");
            }
            finally
            {
                lock (_writeTaskLock)
                {
                    _writeTask = null;
                }
            }            
        }
    }
}
