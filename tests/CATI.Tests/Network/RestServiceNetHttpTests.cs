/*
 * Exercises RestServiceNetHttp against a local HttpListener that sends scripted replies. The
 * server task is started before the requests and awaited after them, so each request meets the
 * next reply in order. Each request's Authorization header and body are recorded for the checks at
 * the end. A second test points at a port nothing listens on, and a third checks the mapping of
 * gRPC statuses to HTTP codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Network.NetStandard;
using Grpc.Core;
using GarmeRia.Network.gRPC.Extensions;
using Xunit;

namespace CATI.Tests.Network
{
    /// <summary>
    /// The REST service against a local listener: the status codes and values the callers branch
    /// on, and the token the server sees.
    /// </summary>
    public class RestServiceNetHttpTests
    {
        /// <summary>
        /// The reply bodies use the key list in lower case, so filling List depends on the parser
        /// matching names regardless of case, which the first assertions check.
        /// </summary>
        public class ResponseItems : Response
        {
            public List<string> List { get; private set; }
        }

        /// <summary>
        /// The service reads the token from here; the listener sees it as Bearer tok123.
        /// </summary>
        class Auth : IAuthenticationProvider
        {
            public string Token { get; set; }
        }

        /// <summary>
        /// Answers each request with the next status and body, and records each Authorization
        /// header and request body.
        /// </summary>
        static async Task<List<string>> ServeAsync(HttpListener listener, params (int status, string body)[] replies)
        {
            // Handles exactly one request per reply, one after another, and records "header|body"
            // for each.
            var seen = new List<string>();
            foreach (var reply in replies)
            {
                var ctx = await listener.GetContextAsync();
                using (var reader = new StreamReader(ctx.Request.InputStream))
                {
                    // An empty body still leaves the separator, as in "Bearer tok123|".
                    seen.Add(ctx.Request.Headers["Authorization"] + "|" + await reader.ReadToEndAsync());
                }
                ctx.Response.StatusCode = reply.status;
                var bytes = Encoding.UTF8.GetBytes(reply.body);
                await ctx.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            return seen;
        }

        /// <summary>
        /// Port 0 lets the system pick an unused port; the probe is stopped so that the listener or
        /// the failing request can use it.
        /// </summary>
        static string FreeEndpoint()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        [Fact]
        public async Task RepliesBecomeCodesAndOnlySuccessIsParsed()
        {
            var endpoint = FreeEndpoint();
            using var listener = new HttpListener();
            listener.Prefixes.Add(endpoint);
            listener.Start();
            IRestService rest = new RestServiceNetHttp();
            var auth = new Auth { Token = "tok123" };
            // Not awaited here, so the listener answers while the requests below run.
            var server = ServeAsync(listener,
                (200, "{\"list\":[\"a\",\"b\"]}"), (401, "{\"list\":[\"x\"]}"), (500, "oops"), (200, "{\"list\":[\"c\"]}"));

            var ok = await new Request<ResponseItems>(RequestType.DataRead, "api/items").DoRequestAsync(rest, endpoint, auth);
            var denied = await new Request<ResponseItems>(RequestType.Get, "api/items").DoRequestAsync(rest, endpoint, auth);
            // Uses the service's own DoRequestAsync instead of the Request extension; the 500
            // reply must still come back as a response.
            var failed = await rest.DoRequestAsync(new Request<ResponseItems>(RequestType.Get, "api/items"), endpoint, auth);
            // The anonymous payload is sent as the JSON body {"Name":"n"}, which seen[3] checks.
            var posted = await new Request<ResponseItems>(RequestType.NetUpload, "api/items").DoRequestAsync(new { Name = "n" }, rest, endpoint, auth);
            var seen = await server;

            Assert.True(ok.IsSuccess());
            Assert.Equal(new[] { "a", "b" }, ok.List);
            Assert.Equal(401, denied.HttpCode);
            Assert.False(denied.IsSuccess());
            // The 401 body holds a list but is not parsed, so List stays null.
            Assert.Null(denied.List);
            Assert.Equal(500, failed.HttpCode);
            Assert.False(failed.IsSuccess());
            Assert.Equal(new[] { "c" }, posted.List);
            Assert.Equal("Bearer tok123|", seen[0]);
            Assert.Equal("Bearer tok123|{\"Name\":\"n\"}", seen[3]);
        }

        [Fact]
        public async Task UnreachableServerGivesNetworkExNotThrow()
        {
            IRestService rest = new RestServiceNetHttp();
            // Nothing listens on the fresh port, so the connection fails; the error must be
            // returned in NetworkEx, not thrown.
            var resp = await new Request<ResponseItems>(RequestType.Get, "api/items")
                .DoRequestAsync(rest, FreeEndpoint(), new Auth { Token = "t" });

            Assert.NotNull(resp.NetworkEx);
            Assert.False(resp.IsSuccess());
        }

        [Fact]
        public void GrpcStatusesMapToTheHttpCodesCallersCheck()
        {
            Assert.Equal(200, StatusCode.OK.ToHttpCode());
            Assert.Equal(400, StatusCode.InvalidArgument.ToHttpCode());
            Assert.Equal(401, StatusCode.Unauthenticated.ToHttpCode());
            Assert.Equal(403, StatusCode.PermissionDenied.ToHttpCode());
            Assert.Equal(500, StatusCode.Internal.ToHttpCode());
            Assert.Equal(503, StatusCode.Unavailable.ToHttpCode());
        }
    }
}
