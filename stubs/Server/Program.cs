// Stand-in for the app's backend: an ASP.NET Core program on 127.0.0.1, REST on one port and gRPC (h2c) on another.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace CATI.Server
{
    /// <summary>
    /// Starts the server: <c>--rest-port N --grpc-port M</c> (0 or none = a free port), <c>--seed file</c>
    /// (default seed.json beside the program). Prints "REST http://127.0.0.1:N gRPC http://127.0.0.1:M" once listening.
    /// </summary>
    public static class Program
    {
        /// <summary>Entry point.</summary>
        public static async Task Main(string[] args)
        {
            var restPort = FreePort(Arg(args, "--rest-port"));
            var grpcPort = FreePort(Arg(args, "--grpc-port"));
            while (grpcPort == restPort)
            {
                grpcPort = FreePort(null);
            }
            var store = Store.Load(Arg(args, "--seed") ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));

            store.RestBase = $"http://127.0.0.1:{restPort}";
            var builder = WebApplication.CreateSlimBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(k =>
            {
                k.Listen(IPAddress.Loopback, restPort, o => o.Protocols = HttpProtocols.Http1);
                k.Listen(IPAddress.Loopback, grpcPort, o => o.Protocols = HttpProtocols.Http2);
            });
            builder.Services.AddSingleton(store);
            builder.Services.AddGrpc();
            var app = builder.Build();

            // Calls made before login; everything in "api" needs a token the server issued.
            var open = app.MapGroup("");
            var api = app.MapGroup("").AddEndpointFilter(async (ctx, next) =>
            {
                lock (store)
                {
                    ctx.HttpContext.Items["user"] = store.UserOfToken(ctx.HttpContext.Request.Headers.Authorization);
                }
                return ctx.HttpContext.Items["user"] == null ? Results.Unauthorized() : await next(ctx);
            });
            AuthApi.Map(open, api, store);
            PollsApi.Map(api, store);
            UploadsApi.Map(open, api, store);
            CaseLogsApi.Map(api, store);
            BillingApi.Map(api, store);
            QualityApi.Map(api, store);
            MiscApi.Map(open, store);
            app.MapGrpcService<PollsApi.EnumeratorGrpc>();
            app.MapGrpcService<PollsApi.QuaviVioGrpc>();
            app.MapGrpcService<PollsApi.QuotaGrpc>();
            app.MapGrpcService<UploadsApi.CouchDbGrpc>();
            app.MapGrpcService<CaseLogsApi.CaseLogGrpc>();
            app.MapGrpcService<MiscApi.ConfigGrpc>();

            await app.StartAsync();
            Console.WriteLine($"REST http://127.0.0.1:{restPort} gRPC http://127.0.0.1:{grpcPort}");
            await app.WaitForShutdownAsync();
        }

        /// <summary>The user of the request's token (set by the token filter).</summary>
        public static Store.User Me(HttpContext context) => (Store.User)context.Items["user"];

        /// <summary>The user of a gRPC call's "authorization" metadata; an unknown token is refused as Unauthenticated.</summary>
        public static Store.User Me(Store store, ServerCallContext context)
        {
            lock (store)
            {
                return store.UserOfToken(context.RequestHeaders.GetValue("authorization"))
                    ?? throw new RpcException(new Status(StatusCode.Unauthenticated, "Unknown token"));
            }
        }

        /// <summary>A reply message built from the JSON of an answer object (the same object the REST twin returns).</summary>
        public static T Reply<T>(object answer) where T : IMessage, new() =>
            (T)Parser.Parse(JsonSerializer.Serialize(answer, Store.Json), new T().Descriptor);

        private static readonly JsonParser Parser = new(JsonParser.Settings.Default.WithIgnoreUnknownFields(true));

        /// <summary>The value after an option, or null.</summary>
        private static string Arg(string[] args, string name)
        {
            var i = Array.IndexOf(args, name);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }

        /// <summary>The given port, or a free loopback port for 0 or none.</summary>
        private static int FreePort(string port)
        {
            if (int.TryParse(port, out var p) && p > 0)
            {
                return p;
            }
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            p = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return p;
        }
    }
}
