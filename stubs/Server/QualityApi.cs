// Stand-in for the app's backend: quality checks (polls assigned to a checker, interviews to review, notes).
using System.Text.Json.Nodes;

namespace CATI.Server
{
    /// <summary>Quality-check routes; each checker sees only the assignments whose qcUserId is theirs.</summary>
    public static class QualityApi
    {
        /// <summary>Maps the REST routes.</summary>
        public static void Map(RouteGroupBuilder api, Store store)
        {
            api.MapGet("api/qualitycheck/assignedpolls", (HttpContext c, int? page, int? pageSzie) => PollsApi.Locked(store, () =>
                Results.Ok(Store.Page(Mine(store, Program.Me(c)), page ?? 1, pageSzie ?? 50).Select(a => new { pollId = (long)a["pollId"], title = Store.Str(a, "title") }))));

            api.MapGet("api/qualitycheck/callbacks", (HttpContext c, long pollId, int? page, int? pageSize) => PollsApi.Locked(store, () =>
                Results.Ok(Store.Page(Interviews(store, Program.Me(c), pollId), page ?? 1, pageSize ?? 50))));

            api.MapGet("api/qualitycheck/enumerators", (HttpContext c, long pollId, int? page, int? pageSize) => PollsApi.Locked(store, () =>
                Results.Ok(Store.Page(Interviews(store, Program.Me(c), pollId).Select(i => new { enumeratorId = Store.Str(i, "enumeratorId"), enumeratorName = Store.Str(i, "enumeratorName") })
                    .Distinct(), page ?? 1, pageSize ?? 50))));

            api.MapPost("api/qualitycheck/savenotes", (HttpContext c, JsonObject body) => PollsApi.Locked(store, () =>
            {
                var user = Program.Me(c);
                var ups = Store.Str(body, "userPollStateId");
                if (!Mine(store, user).Any(a => ((JsonArray)a["interviews"]).Any(i => Store.Str((JsonObject)i, "userPollStateId") == ups)))
                {
                    return Results.NotFound();
                }
                store.QualityNotes.Add(new JsonObject
                {
                    ["userPollStateId"] = ups, ["enumeratorId"] = user.UserId, ["createdDate"] = DateTime.UtcNow,
                    ["notes"] = Store.Str(body, "notes"), ["responseType"] = int.TryParse(Store.Str(body, "responseType"), out var r) ? r : 0
                });
                return Results.Ok(store.QualityNotes.Where(n => Store.Str(n, "userPollStateId") == ups)
                    .Select(n => new { enumeratorId = Store.Str(n, "enumeratorId"), createdDate = n["createdDate"], notes = Store.Str(n, "notes") }));
            }));
        }

        private static List<JsonObject> Mine(Store store, Store.User user) => store.QualityChecks.Where(a => Store.Str(a, "qcUserId") == user.UserId).ToList();

        private static IEnumerable<JsonObject> Interviews(Store store, Store.User user, long pollId) =>
            Mine(store, user).Where(a => (long)a["pollId"] == pollId).SelectMany(a => ((JsonArray)a["interviews"]).Cast<JsonObject>());
    }
}
