using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Grpc.Net.Client;
using QuaviVio.MobileWeb.gRPCService;

namespace GarmeRia.Network.gRPC.Network
{
    /// <summary>
    /// A developer check of the gRPC connection: makes a number of Config.GetFamilyLocalizations
    /// calls through a given message handler and reports each one.
    /// </summary>
    public static class GreeterTest
    {
        /// <summary>
        /// Makes <paramref name="count"/> calls to <paramref name="url"/>, all at once when
        /// <paramref name="inParallel"/> is set and one after another otherwise, and returns one
        /// line per call with the number of cultures received and the time taken. A failed call
        /// throws.
        /// </summary>
        public static async Task<IList<string>> StressTestAsync(int count, bool inParallel, HttpMessageHandler handler, string url)
        {
            using (var channel = GrpcChannel.ForAddress(url, new GrpcChannelOptions { HttpHandler = handler, DisposeHttpClient = false }))
            {
                var client = new Config.ConfigClient(channel);
                if (inParallel)
                {
                    var lines = await Task.WhenAll(Enumerable.Range(1, count).Select(i => CallAsync(client, i)));
                    return lines.ToList();
                }
                var results = new List<string>();
                for (var i = 1; i <= count; i++)
                {
                    results.Add(await CallAsync(client, i));
                }
                return results;
            }
        }

        private static async Task<string> CallAsync(Config.ConfigClient client, int number)
        {
            var watch = Stopwatch.StartNew();
            var reply = await client.GetFamilyLocalizationsAsync(new LocalizationsModelRequest { Application = "mobilecati" });
            return $"Call {number}: {reply.Resources.Count} cultures in {watch.ElapsedMilliseconds} ms";
        }
    }
}
