// Stand-in for the app's backend: an interviewer's case logs and the comments sent on them.
using System.Text.Json.Nodes;
using Grpc.Core;
using QuaviVio.MobileWeb.gRPCService;

namespace CATI.Server
{
    /// <summary>Case-log routes and the gRPC CaseLog service. Comments are added to the case log's Notes.</summary>
    public static class CaseLogsApi
    {
        /// <summary>Maps the REST routes.</summary>
        public static void Map(RouteGroupBuilder api, Store store)
        {
            api.MapGet("api/caselog/list", (HttpContext c, int? page, int? pageSize, string pollId) =>
                PollsApi.Locked(store, () => Results.Ok(List(store, Program.Me(c), page ?? 1, pageSize ?? 50, pollId))));

            api.MapGet("api/caselog/byid", (HttpContext c, string userPollStateId) => PollsApi.Locked(store, () =>
                Mine(store, Program.Me(c), userPollStateId) is { } log ? Results.Ok(Public(log)) : Results.NotFound()));

            api.MapPost("api/enumerator/caselog/sendcomments", (HttpContext c, JsonObject body) => PollsApi.Locked(store, () =>
            {
                var log = Mine(store, Program.Me(c), Store.Str(body, "userPollStateId"));
                var comment = Store.Str(body, "comment");
                if (log == null || string.IsNullOrWhiteSpace(comment))
                {
                    return Results.BadRequest(new { success = false });
                }
                var notes = Store.Str(log, "notes");
                log["notes"] = string.IsNullOrEmpty(notes) ? comment : notes + "\n" + comment;
                var to = store.Users.Where(u => u.Roles.Contains("Interview Supervisor")).Select(u => u.Email).ToArray();
                return Results.Ok(new { success = true, receipients = to });
            }));
        }

        /// <summary>A page of the user's case logs, newest first, optionally for one poll.</summary>
        public static object List(Store store, Store.User user, int page, int pageSize, string pollId)
        {
            var logs = store.CaseLogs.Where(l => Store.Str(l, "enumeratorId") == user.UserId && (string.IsNullOrEmpty(pollId) || Store.Str(l, "pollId") == pollId))
                .OrderByDescending(l => Store.Str(l, "createdDateTime")).ToList();
            return new { items = Store.Page(logs, page, pageSize).Select(Public), totalItems = logs.Count };
        }

        private static JsonObject Mine(Store store, Store.User user, string userPollStateId) =>
            store.CaseLogs.FirstOrDefault(l => Store.Str(l, "enumeratorId") == user.UserId && Store.Str(l, "userPollStateId") == userPollStateId);

        private static JsonObject Public(JsonObject log)
        {
            var copy = (JsonObject)log.DeepClone();
            copy.Remove("enumeratorId");
            return copy;
        }

        /// <summary>gRPC CaseLog: pages of the caller's case logs.</summary>
        public class CaseLogGrpc : CaseLog.CaseLogBase
        {
            private readonly Store _store;

            /// <summary>Creates the service over the store.</summary>
            public CaseLogGrpc(Store store) => _store = store;

            /// <inheritdoc/>
            public override Task<CaseLogsReply> GetCaseLogs(CaseLogsRequest request, ServerCallContext context) =>
                PollsApi.Grpc<CaseLogsReply>(_store, context, user => List(_store, user, Math.Max(1, request.Page), request.PageSize == 0 ? 50 : request.PageSize, request.PollId));
        }
    }
}
