// Stand-in for the app's backend: couch documents (user poll states), call recordings, calls info, media, support and recovery uploads.
using System.Text.Json.Nodes;
using Grpc.Core;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using QuaviVio.MobileWeb.gRPCService;

namespace CATI.Server
{
    /// <summary>
    /// Upload routes and the gRPC CouchDb service. A stored user poll state (a couch document with a poll id, either
    /// flat or as {Poll, UserPollState}) becomes the interviewer's case log; a Complete one counts for the poll, marks the
    /// respondent as interviewed and credits the poll's costPerComplete.
    /// </summary>
    public static class UploadsApi
    {
        /// <summary>Maps the REST routes; stored files are read back without a token.</summary>
        public static void Map(RouteGroupBuilder open, RouteGroupBuilder api, Store store)
        {
            open.MapGet("uploads/{name}", (string name) =>
                PollsApi.Locked(store, () => store.Files.TryGetValue(name, out var data) ? Results.File(data, "application/octet-stream", name) : Results.NotFound()));

            api.MapPost("api/quavivio/upload", async (HttpContext c) =>
            {
                var (fields, fileName, data) = await ReadMultipartAsync(c.Request);
                var name = $"{Guid.NewGuid():N}-{fields.GetValueOrDefault("imgfilename") ?? fileName}";
                return PollsApi.Locked(store, () =>
                {
                    store.Files[name] = data;
                    return Results.Ok(new { uploadAddress = Address(store, name) });
                });
            });

            // Support also hears from people who cannot sign in (the login page's contact form): no token needed.
            open.MapPost("api/enumerator/contactus", (HttpContext c, JsonObject body) => PollsApi.Locked(store, () =>
            {
                var userId = store.UserOfToken(c.Request.Headers.Authorization)?.UserId;
                store.Inbox.Add(new JsonObject { ["kind"] = "contactus", ["userId"] = userId, ["body"] = body });
                // Support reads the message (here on the output), without the debug logs and info it carries.
                var message = (body.FirstOrDefault().Value as JsonObject)?.DeepClone().AsObject() ?? new JsonObject();
                message.Remove("Debug Logs");
                message.Remove("Debug Info");
                Console.WriteLine($"Support message from user {userId ?? "(not signed in)"}: {message.ToJsonString()}");
                return Results.Ok(new { code = 0, message = "Message received" });
            }));

            api.MapPost("api/couchdb/app-userpollstate-recover", async (HttpContext c) =>
            {
                var text = await new StreamReader(c.Request.Body).ReadToEndAsync();
                return PollsApi.Locked(store, () =>
                {
                    if (JsonNode.Parse(text) is not JsonObject doc)
                    {
                        return Results.BadRequest(new { message = "Not a JSON object" });
                    }
                    store.Inbox.Add(new JsonObject { ["kind"] = "recover", ["userId"] = Program.Me(c).UserId, ["body"] = doc.DeepClone() });
                    return Results.Ok(SaveCouch(store, Program.Me(c), "app-userpollstate", doc));
                });
            });

            api.MapPost("api/enumerator/callsinfo", (HttpContext c, JsonObject body) =>
                PollsApi.Locked(store, () => Results.Ok(SaveCallsInfo(store, Program.Me(c), body))));

            api.MapPost("api/enumerator/calls", async (HttpContext c) =>
            {
                var (fields, fileName, data) = await ReadMultipartAsync(c.Request);
                var json = new JsonObject();
                foreach (var f in fields)
                {
                    json[f.Key] = f.Value;
                }
                return PollsApi.Locked(store, () => Results.Ok(SaveRecording(store, json, fields.GetValueOrDefault("CallFileName") ?? fileName, data)));
            });
        }

        /// <summary>Where a stored file can be read back.</summary>
        public static string Address(Store store, string name) => $"{store.RestBase}/uploads/{Uri.EscapeDataString(name)}";

        /// <summary>
        /// Reads a multipart body: parts with a form name are fields; the other part is the file, named by its
        /// Content-Disposition filename or by the app's own "filename" part header.
        /// </summary>
        public static async Task<(Dictionary<string, string> Fields, string FileName, byte[] Data)> ReadMultipartAsync(HttpRequest request)
        {
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string fileName = null;
            byte[] data = Array.Empty<byte>();
            var boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(request.ContentType).Boundary).Value;
            var reader = new MultipartReader(boundary, request.Body);
            for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
            {
                var disposition = section.GetContentDispositionHeader();
                var file = disposition?.FileName.Value ?? (section.Headers.TryGetValue("filename", out var f) ? f.ToString() : null);
                if (file == null && disposition?.Name.Value is { } name)
                {
                    fields[HeaderUtilities.RemoveQuotes(name).Value] = await new StreamReader(section.Body).ReadToEndAsync();
                    continue;
                }
                var buffer = new MemoryStream();
                await section.Body.CopyToAsync(buffer);
                (fileName, data) = (HeaderUtilities.RemoveQuotes(file ?? "file").Value, buffer.ToArray());
            }
            return (fields, fileName, data);
        }

        /// <summary>Stores a calls-info document.</summary>
        public static object SaveCallsInfo(Store store, Store.User user, JsonObject postData)
        {
            store.Inbox.Add(new JsonObject { ["kind"] = "callsinfo", ["userId"] = user.UserId, ["body"] = postData });
            return new { code = 0, message = "Stored", metaData = new[] { new { name = "id", type = "string", value = Store.Str(postData, "id") } } };
        }

        /// <summary>Stores a call recording and its metadata; answers the transfer id and where the file is.</summary>
        public static object SaveRecording(Store store, JsonObject fields, string fileName, byte[] data)
        {
            var transferId = Store.Str(fields, "transferId") ?? Guid.NewGuid().ToString("N");
            var name = $"call-{transferId}-{Path.GetFileName(fileName ?? "recording")}";
            store.Files[name] = data;
            store.Inbox.Add(new JsonObject { ["kind"] = "recording", ["file"] = name, ["bytes"] = data.Length, ["body"] = fields });
            return new { transferId, userPollStateId = Store.Str(fields, "userPollStateId"), uploadAddress = Address(store, name) };
        }

        /// <summary>Stores a couch document (keeping its _id, moving _rev on) and updates the case log it describes.</summary>
        public static object SaveCouch(Store store, Store.User user, string database, JsonObject doc)
        {
            var id = Store.Str(doc, "_id") ?? Guid.NewGuid().ToString("N");
            var key = database + "/" + id;
            var rev = (store.Couch.TryGetValue(key, out var old) && int.TryParse(Store.Str(old, "_rev")?.Split('-')[0], out var n) ? n : 0) + 1;
            doc["_id"] = id;
            doc["_rev"] = $"{rev}-{Guid.NewGuid():N}";
            store.Couch[key] = doc;
            var ups = doc.FirstOrDefault(p => string.Equals(p.Key, "userPollState", StringComparison.OrdinalIgnoreCase)).Value as JsonObject ?? doc;
            var pollId = Store.Str(ups, "pollId") ?? Store.Str(doc.FirstOrDefault(p => string.Equals(p.Key, "poll", StringComparison.OrdinalIgnoreCase)).Value as JsonObject, "id");
            if (long.TryParse(pollId, out var pid) && store.PollById(pid) is { } poll)
            {
                RecordCase(store, user, poll, Store.Str(ups, "id") ?? id, ups);
            }
            return new { id, rev = Store.Str(doc, "_rev") };
        }

        private static void RecordCase(Store store, Store.User user, Store.Poll poll, string upsId, JsonObject ups)
        {
            var log = store.CaseLogs.FirstOrDefault(l => Store.Str(l, "userPollStateId") == upsId);
            var wasComplete = Store.Str(log, "pollState") == "Complete";
            if (log == null)
            {
                log = new JsonObject { ["enumeratorId"] = user.UserId, ["userPollStateId"] = upsId, ["pollId"] = poll.PollId.ToString() };
                store.CaseLogs.Add(log);
            }
            var created = Store.Str(ups, "createdDate") ?? DateTime.UtcNow.ToString("o");
            log["publicName"] = Store.Str(poll.Info, "title");
            log["createdDateTime"] = created;
            log["callDate"] = created;
            // The app's poll state "Completed" is the case log's "Complete".
            var state = Store.Str(ups, "state") == "Completed" ? "Complete" : Store.Str(ups, "state");
            log["pollState"] = state;
            log["syncStatus"] = "Synced";
            log["taskType"] = Store.Str(ups, "taskType") ?? Store.Str(poll.Info, "taskType");
            log["mobileNumber"] = Store.Str(ups, "mobileNumber");
            if (state != "Complete" || wasComplete)
            {
                return;
            }
            poll.TotalCompletes++;
            store.FindRespondent(Store.Str(ups, "mobileNumber"), Store.Str(ups, "userId"))?.Interviewed.Add(poll.PollId);
            if (double.TryParse(Store.Str(poll.Info, "costPerComplete"), out var pay) && pay > 0)
            {
                BillingApi.AddTransaction(store, user, new JsonObject
                {
                    ["description"] = "Complete: " + Store.Str(poll.Info, "title"), ["amount"] = pay, ["state"] = "Credit", ["transactionType"] = "Credit",
                    ["paymentType"] = "CostPerComplete", ["pollId"] = poll.PollId.ToString(), ["pollTitle"] = Store.Str(poll.Info, "title"),
                    ["userPollStateId"] = long.TryParse(upsId, out var u) ? u : 0
                });
            }
        }

        /// <summary>gRPC CouchDb: stores a document in a database.</summary>
        public class CouchDbGrpc : CouchDb.CouchDbBase
        {
            private readonly Store _store;

            /// <summary>Creates the service over the store.</summary>
            public CouchDbGrpc(Store store) => _store = store;

            /// <inheritdoc/>
            public override Task<CouchSaveReply> Save(AnyCouchDocument request, ServerCallContext context) =>
                PollsApi.Grpc<CouchSaveReply>(_store, context, user =>
                    SaveCouch(_store, user, request.Database, JsonNode.Parse(Google.Protobuf.JsonFormatter.Default.Format(request.CouchDocument)).AsObject()));
        }
    }
}
