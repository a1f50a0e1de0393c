// Stand-in for the Java.Lang part of Mono.Android: the base object of bound Java types, the runtime and the system clock.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Java.Lang
{
    /// <summary>
    /// Base of every bound Java type.
    /// </summary>
    public class Object : IDisposable
    {
        /// <summary>
        /// Releases the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases the object; derived types free their resources here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// java.lang.SecurityException.
    /// </summary>
    public class SecurityException : System.Exception
    {
        /// <summary>
        /// Creates the exception with a message.
        /// </summary>
        public SecurityException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// java.lang.System.
    /// </summary>
    public static class JavaSystem
    {
        /// <summary>
        /// Milliseconds since the Unix epoch.
        /// </summary>
        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }

    /// <summary>
    /// java.lang.Runtime: runs commands of the host as processes.
    /// </summary>
    public class Runtime : Object
    {
        private static readonly Runtime _runtime = new Runtime();

        /// <summary>
        /// The runtime of this process.
        /// </summary>
        public static Runtime GetRuntime()
        {
            return _runtime;
        }

        /// <summary>
        /// Runs a command line (program and arguments split on spaces).
        /// </summary>
        public Process Exec(string command)
        {
            return Exec(command.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Runs a program with its arguments; its output is read from <see cref="Process.InputStream"/>.
        /// </summary>
        public Process Exec(string[] command)
        {
            if (command[0] == "logcat")
            {
                return Logcat(command);
            }

            var info = new ProcessStartInfo(command[0]) { RedirectStandardOutput = true, UseShellExecute = false };
            for (int i = 1; i < command.Length; i++)
            {
                info.ArgumentList.Add(command[i]);
            }

            return new Process(System.Diagnostics.Process.Start(info));
        }

        // The device's logcat on the device log (Android.Util.Log): "-c" clears it; "-d" dumps the
        // lines its filters ("TAG:V" keeps a tag at every level, "*:E" keeps errors) let through.
        private static Process Logcat(string[] command)
        {
            var lines = Android.Util.Log.Lines;
            var output = new StringBuilder();
            lock (lines)
            {
                if (command.Contains("-c"))
                {
                    lines.Clear();
                }
                else
                {
                    var tags = command.Skip(1).Where(a => a.EndsWith(":V")).Select(a => a.Substring(0, a.Length - 2)).ToList();
                    var errors = command.Contains("*:E");
                    foreach (var line in lines.Where(l => tags.Any(t => l.Substring(2).StartsWith(t + ":")) || (errors && l.StartsWith("E/"))))
                    {
                        output.AppendLine(line);
                    }
                }
            }

            return new Process(new MemoryStream(Encoding.UTF8.GetBytes(output.ToString())));
        }
    }

    /// <summary>
    /// java.lang.Process: a started command.
    /// </summary>
    public class Process : Object
    {
        private readonly System.Diagnostics.Process _process;

        private readonly Stream _output;

        internal Process(System.Diagnostics.Process process)
        {
            _process = process;
        }

        internal Process(Stream output)
        {
            _output = output;
        }

        /// <summary>
        /// The standard output of the command.
        /// </summary>
        public Stream InputStream => _output ?? _process.StandardOutput.BaseStream;
    }
}

namespace Java.Util.Concurrent
{
    /// <summary>
    /// java.util.concurrent.ExecutorService.
    /// </summary>
    public interface IExecutorService
    {
        /// <summary>
        /// Runs a task on the executor.
        /// </summary>
        void Execute(Action task);

        /// <summary>
        /// Stops accepting tasks.
        /// </summary>
        void Shutdown();
    }

    /// <summary>
    /// java.util.concurrent.Executors.
    /// </summary>
    public static class Executors
    {
        /// <summary>
        /// An executor that runs its tasks one after another on one thread.
        /// </summary>
        public static IExecutorService NewSingleThreadExecutor()
        {
            var thread = new Android.OS.HandlerThread("pool-thread");
            thread.Start();
            return new SingleThreadExecutor(new Android.OS.Handler(thread.Looper));
        }

        private sealed class SingleThreadExecutor : IExecutorService
        {
            private readonly Android.OS.Handler _handler;

            public SingleThreadExecutor(Android.OS.Handler handler)
            {
                _handler = handler;
            }

            public void Execute(Action task)
            {
                _handler.Post(task);
            }

            public void Shutdown()
            {
                _handler.Looper.Quit();
            }
        }
    }
}

namespace Java.Lang
{
    /// <summary>
    /// java.lang.CharSequence.
    /// </summary>
    public interface ICharSequence
    {
    }

    /// <summary>
    /// java.lang.String.
    /// </summary>
    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        /// <summary>A Java string of a .NET string.</summary>
        public String(string value)
        {
            _value = value;
        }

        /// <summary>The text.</summary>
        public override string ToString()
        {
            return _value;
        }
    }
}
