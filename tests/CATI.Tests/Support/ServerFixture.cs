using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace CATI.Tests.Support
{
    /// <summary>
    /// Starts the built backend stand-in (stubs/Server) on free loopback ports for a test class and stops it after.
    /// Its output lines are kept, so a test can read what the server logs (e.g. the confirmation codes it sends).
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private readonly Process _process;
        private readonly string _seed;

        /// <summary>Starts the server and waits for its ports line.</summary>
        public ServerFixture() : this(null)
        {
        }

        /// <summary>
        /// Starts the server on its seed data as changed by the given action (none: as it is), and
        /// waits for its ports line.
        /// </summary>
        protected ServerFixture(Action<JsonNode> changeSeed)
        {
            // The tests run from tests/CATI.Tests/bin/<Configuration>/net10.0; the server builds to stubs/Server/bin/<Configuration>/net10.0.
            var dir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var configuration = dir.Parent.Name;
            var root = dir;
            while (!File.Exists(Path.Combine(root.FullName, "CATI.sln")))
            {
                root = root.Parent;
            }
            var dll = Path.Combine(root.FullName, "stubs", "Server", "bin", configuration, dir.Name, "Server.dll");
            var seed = "";
            if (changeSeed != null)
            {
                var data = JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(dll), "seed.json")));
                changeSeed(data);
                _seed = Path.GetTempFileName();
                File.WriteAllText(_seed, data.ToJsonString());
                seed = $" --seed \"{_seed}\"";
            }
            var ports = new TaskCompletionSource<string>();
            _process = new Process
            {
                StartInfo = new ProcessStartInfo("dotnet", $"\"{dll}\" --rest-port 0 --grpc-port 0{seed}") { RedirectStandardOutput = true, RedirectStandardError = true }
            };
            _process.OutputDataReceived += (_, e) =>
            {
                if (e.Data == null)
                {
                    ports.TrySetException(new InvalidOperationException("The server stopped before listening."));
                    return;
                }
                Output.Enqueue(e.Data);
                if (e.Data.StartsWith("REST "))
                {
                    ports.TrySetResult(e.Data);
                }
            };
            _process.ErrorDataReceived += (_, e) => Output.Enqueue(e.Data);
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            if (!ports.Task.Wait(TimeSpan.FromSeconds(30)))
            {
                throw new TimeoutException("The server did not print its ports.");
            }
            var words = ports.Task.Result.Split(' ');
            RestUrl = words[1];
            GrpcUrl = words[3];
        }

        /// <summary>The REST address, e.g. http://127.0.0.1:5080.</summary>
        public string RestUrl { get; }

        /// <summary>The gRPC (h2c) address, e.g. http://127.0.0.1:5081.</summary>
        public string GrpcUrl { get; }

        /// <summary>Every line the server has written so far.</summary>
        public ConcurrentQueue<string> Output { get; } = new ConcurrentQueue<string>();

        /// <summary>The last confirmation code the server sent to an e-mail, or null.</summary>
        public string ConfirmationCode(string email) =>
            Output.LastOrDefault(l => l != null && l.StartsWith($"Confirmation code for {email}: "))?.Split(' ').Last();

        /// <summary>Stops the server.</summary>
        public void Dispose()
        {
            _process.Kill(true);
            _process.WaitForExit();
            _process.Dispose();
            if (_seed != null)
            {
                File.Delete(_seed);
            }
        }
    }
}
