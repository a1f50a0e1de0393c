// Stand-in for the app's backend: the poll catalogue, survey contexts, samples, respondents, eligibility and quotas.
using System.Text.Json.Nodes;
using Grpc.Core;
using QuaviVio.MobileWeb.gRPCService;

namespace CATI.Server
{
    /// <summary>Poll and survey routes (REST twins) and the gRPC services Enumerator, QuaviVio and Quota.</summary>
    public static class PollsApi
    {
        /// <summary>Maps the REST routes.</summary>
        public static void Map(RouteGroupBuilder api, Store store)
        {
            api.MapGet("api/enumerator/surveys", (HttpContext c, int? page, int? pageSize, string alsoInclude) =>
                Locked(store, () => Results.Ok(Surveys(store, Program.Me(c), page ?? 1, pageSize ?? 400, alsoInclude))));
            api.MapGet("api/quavivio/polls", (string pollIds) =>
                Locked(store, () => Results.Ok((pollIds ?? "").Split(',').Select(id => Context(store, long.TryParse(id, out var p) ? p : 0)).Where(x => x != null))));
            api.MapGet("api/enumerator/fetchsample", (HttpContext c, long pollId, string sampleExiryDate) =>
                Locked(store, () => Sample(store, Program.Me(c), pollId, sampleExiryDate) is { } s ? Results.Ok(s) : Results.NotFound()));
            api.MapGet("api/enumerator/projects", (HttpContext c) => Locked(store, () => Results.Ok(Projects(store, Program.Me(c)))));
            api.MapPost("api/enumerator/v2/lookupmobile", (JsonObject body) =>
                Locked(store, () => Results.Ok(Lookup(store, Store.Str(body, "mobileNumber"), Store.Str(body, "countryCode")))));
            api.MapGet("api/enumerator/IsEligible", (long pollId, string userId, string mobileNumber) =>
                Locked(store, () => Eligible(store, pollId, userId, mobileNumber) is { } e ? Results.Ok(e) : Results.NotFound()));
            api.MapGet("api/enumerator/UniqueCodeIsEligible", (long pollId, string userId, string uniqueCode) =>
                Locked(store, () =>
                {
                    var poll = store.PollById(pollId);
                    if (poll == null)
                    {
                        return Results.NotFound();
                    }
                    var known = poll.UniqueCodes.TryGetValue(uniqueCode ?? "", out var used);
                    return Results.Ok(new { isEligibleForInterview = known && !used, ineligibleStatus = !known ? "Invalid" : used ? "UniqueCodeAlreadyUsed" : null });
                }));
            api.MapGet("api/quota/results", (long pollId) =>
                Locked(store, () => Quotas(store, pollId) is { } q ? Results.Ok(q) : Results.NotFound()));
        }

        /// <summary>Runs a handler under the store's lock.</summary>
        public static IResult Locked(Store store, Func<IResult> handler)
        {
            lock (store)
            {
                return handler();
            }
        }

        /// <summary>The polls assigned to a user that have not expired, plus the ids in alsoInclude.</summary>
        public static object Surveys(Store store, Store.User user, int page, int pageSize, string alsoInclude)
        {
            var extra = (alsoInclude ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToList();
            var polls = store.Polls.Where(p => p.AssignedTo.Contains(user.UserId)
                && (extra.Contains(p.PollId) || !(DateTime.TryParse(Store.Str(p.Info, "expireDate"), out var expire) && expire < DateTime.UtcNow))).ToList();
            var items = Store.Page(polls, page, pageSize).Select(p =>
            {
                var item = (JsonObject)p.Info.DeepClone();
                var left = p.Sample.Count(s => Store.Str(s, "assignedTo") == null);
                item["pollId"] = p.PollId;
                item["totalCompletes"] = p.TotalCompletes;
                item["isSampleAvailable"] = left > 0 || p.Sample.Any(s => Store.Str(s, "assignedTo") == user.UserId);
                item["isSampleDepleted"] = p.Sample.Count > 0 && left == 0;
                return item;
            });
            return new { totalItems = polls.Count, items };
        }

        /// <summary>The survey context of a poll (Poll, Questions, PollDispositions), or null.</summary>
        public static JsonObject Context(Store store, long pollId) => (JsonObject)store.PollById(pollId)?.Context.DeepClone();

        /// <summary>Hands out sample: the user's open items plus unassigned ones, up to the allocation size.</summary>
        public static object Sample(Store store, Store.User user, long pollId, string expiry)
        {
            var poll = store.PollById(pollId);
            if (poll == null)
            {
                return null;
            }
            var size = int.TryParse(Store.Str(poll.SampleMetadata, "sampleAllocationSize"), out var n) ? n : 100;
            var mine = poll.Sample.Where(s => Store.Str(s, "assignedTo") == user.UserId).ToList();
            foreach (var item in poll.Sample.Where(s => Store.Str(s, "assignedTo") == null).Take(Math.Max(0, size - mine.Count)).ToList())
            {
                item["assignedTo"] = user.UserId;
                mine.Add(item);
            }
            var metadata = (JsonObject)poll.SampleMetadata.DeepClone();
            metadata["sampleSize"] = mine.Count;
            metadata["sampleExpiry"] = DateTime.TryParse(expiry, out var e) ? e.ToUniversalTime() : DateTime.UtcNow.Date.AddDays(1);
            var data = mine.Select(s =>
            {
                var copy = (JsonObject)s.DeepClone();
                copy.Remove("assignedTo");
                return copy;
            }).ToList();
            return new { sampleData = data, metadata };
        }

        /// <summary>The polls a user has case logs for.</summary>
        public static object Projects(Store store, Store.User user) => new
        {
            list = store.CaseLogs.Where(l => Store.Str(l, "enumeratorId") == user.UserId).Select(l => Store.Str(l, "pollId")).Distinct()
                .Select(id => new { pollId = id, publicName = Store.Str(store.PollById(long.Parse(id))?.Info, "title") ?? id })
        };

        /// <summary>Looks up a respondent by number; an unknown but well-formed number becomes a new respondent.</summary>
        public static object Lookup(Store store, string mobileNumber, string countryCode)
        {
            var respondent = store.FindRespondent(mobileNumber, null);
            if (respondent == null)
            {
                if (Store.Digits(mobileNumber).Length < 8)
                {
                    return new { isValid = false };
                }
                respondent = new Store.Respondent { MobileNumber = "+" + Store.Digits(mobileNumber), UserId = "R" + (store.Respondents.Count + 2001) };
                respondent.Demographics["country"] = countryCode;
                store.Respondents.Add(respondent);
            }
            return new { userId = respondent.UserId, mCarrierId = respondent.CarrierId, upiDemographics = respondent.Demographics, isValid = !respondent.Blocked };
        }

        /// <summary>Whether a respondent may take a poll: not blocked and not interviewed for it before; null for an unknown poll.</summary>
        public static object Eligible(Store store, long pollId, string userId, string mobileNumber)
        {
            if (store.PollById(pollId) == null)
            {
                return null;
            }
            var r = store.FindRespondent(mobileNumber, userId);
            var status = r == null ? null : r.Blocked ? "Ineligible" : r.Interviewed.Contains(pollId) ? "Completed" : null;
            return new { isEligibleForInterview = status == null, ineligibleStatus = status };
        }

        /// <summary>A poll's quotas with IsQuotaReached worked out; null for an unknown poll.</summary>
        public static object Quotas(Store store, long pollId)
        {
            var poll = store.PollById(pollId);
            return poll == null ? null : new
            {
                results = poll.Quotas.Select(q =>
                {
                    var copy = (JsonObject)q.DeepClone();
                    copy["isQuotaReached"] = (int)q["actualQuota"] >= (int)q["expectedQuota"];
                    return copy;
                }),
                pollId = pollId.ToString(),
                expireMinutesFromNow = 5
            };
        }

        /// <summary>gRPC Enumerator: the poll calls here, the upload calls in <see cref="UploadsApi"/>.</summary>
        public class EnumeratorGrpc : Enumerator.EnumeratorBase
        {
            private readonly Store _store;

            /// <summary>Creates the service over the store.</summary>
            public EnumeratorGrpc(Store store) => _store = store;

            /// <inheritdoc/>
            public override Task<EligibleForInterviewReply> IsEligible(EligibleForInterviewRequest request, ServerCallContext context) =>
                Grpc<EligibleForInterviewReply>(context, _ => Eligible(_store, (long)request.PollId, request.UserId, request.MobileNumber)
                    ?? throw new RpcException(new Status(StatusCode.NotFound, "Unknown poll")));

            /// <inheritdoc/>
            public override Task<GetProjectsReply> GetProjects(GetProjectsRequest request, ServerCallContext context) =>
                Grpc<GetProjectsReply>(context, user => Projects(_store, user));

            /// <inheritdoc/>
            public override Task<FetchSampleReply> FetchSample(FetchFetchSampleRequest request, ServerCallContext context) =>
                Grpc<FetchSampleReply>(context, user => Sample(_store, user, request.PollId, request.SampleExiryDate)
                    ?? throw new RpcException(new Status(StatusCode.NotFound, "Unknown poll")));

            /// <inheritdoc/>
            public override Task<EnumeratorSurveysReply> EnumeratorSurveys(EnumeratorSurveysRequest request, ServerCallContext context) =>
                Grpc<EnumeratorSurveysReply>(context, user => Surveys(_store, user, (int)Math.Max(1, request.Page), request.PageSize == 0 ? 400 : (int)request.PageSize, request.AlsoInclude));

            /// <inheritdoc/>
            public override Task<EnumeratorLookupmobileReply> Lookupmobile(EnumeratorLookupmobileRequest request, ServerCallContext context) =>
                Grpc<EnumeratorLookupmobileReply>(context, _ => Lookup(_store, request.MobileNumber, request.CountryCode));

            /// <inheritdoc/>
            public override Task<CallsInfoReply> SaveCallsInfo(CallsInfoRequest request, ServerCallContext context) =>
                Grpc<CallsInfoReply>(context, user => UploadsApi.SaveCallsInfo(_store, user, JsonNode.Parse(Google.Protobuf.JsonFormatter.Default.Format(request.PostData)).AsObject()));

            /// <inheritdoc/>
            public override async Task<CallsUploadReply> CallsUpload(IAsyncStreamReader<CallsUploadRequest> requestStream, ServerCallContext context)
            {
                Program.Me(_store, context);
                var data = new MemoryStream();
                CallsUploadRequest first = null;
                await foreach (var chunk in requestStream.ReadAllAsync())
                {
                    first ??= chunk;
                    chunk.ChunkData.WriteTo(data);
                }
                if (first == null)
                {
                    throw new RpcException(new Status(StatusCode.InvalidArgument, "No chunks"));
                }
                var fields = JsonNode.Parse(Google.Protobuf.JsonFormatter.Default.Format(WithoutData(first))).AsObject();
                lock (_store)
                {
                    return Program.Reply<CallsUploadReply>(UploadsApi.SaveRecording(_store, fields, first.CallFileName, data.ToArray()));
                }
            }

            private static CallsUploadRequest WithoutData(CallsUploadRequest r)
            {
                var copy = r.Clone();
                copy.ChunkData = Google.Protobuf.ByteString.Empty;
                return copy;
            }

            private Task<T> Grpc<T>(ServerCallContext context, Func<Store.User, object> handler) where T : Google.Protobuf.IMessage, new() =>
                PollsApi.Grpc<T>(_store, context, handler);
        }

        /// <summary>gRPC QuaviVio: the survey context of one poll.</summary>
        public class QuaviVioGrpc : QuaviVio.MobileWeb.gRPCService.QuaviVio.QuaviVioBase
        {
            private readonly Store _store;

            /// <summary>Creates the service over the store.</summary>
            public QuaviVioGrpc(Store store) => _store = store;

            /// <inheritdoc/>
            public override Task<FetchPollReply> FetchPoll(FetchPollRequest request, ServerCallContext context) =>
                Grpc<FetchPollReply>(_store, context, _ => Context(_store, request.PollId) ?? throw new RpcException(new Status(StatusCode.NotFound, "Unknown poll")));
        }

        /// <summary>gRPC Quota: a poll's quota results.</summary>
        public class QuotaGrpc : Quota.QuotaBase
        {
            private readonly Store _store;

            /// <summary>Creates the service over the store.</summary>
            public QuotaGrpc(Store store) => _store = store;

            /// <inheritdoc/>
            public override Task<QuotaResultsReply> QuotaResults(GetQuotaResultsRequest request, ServerCallContext context) =>
                Grpc<QuotaResultsReply>(_store, context, _ => Quotas(_store, (long)request.PollId) ?? throw new RpcException(new Status(StatusCode.NotFound, "Unknown poll")));
        }

        /// <summary>Runs a gRPC handler for the caller's token under the store's lock and turns its answer into the reply message.</summary>
        public static Task<T> Grpc<T>(Store store, ServerCallContext context, Func<Store.User, object> handler) where T : Google.Protobuf.IMessage, new()
        {
            lock (store)
            {
                return Task.FromResult(Program.Reply<T>(handler(Program.Me(store, context))));
            }
        }
    }
}
