// Stand-in for the app's backend: the server's state, kept in memory and seeded from seed.json.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CATI.Server
{
    /// <summary>
    /// Everything the server knows: the seed file's users, polls, samples, respondents, languages,
    /// translations, billing, case logs and quality checks, plus what the app sends while it runs.
    /// Every handler locks the store before it reads or changes it.
    /// </summary>
    public class Store
    {
        /// <summary>JSON settings of the REST side and of the seed file (camelCase out, any case in).</summary>
        public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

        /// <summary>Interviewers, supervisors and invited users.</summary>
        public List<User> Users { get; set; } = new();
        /// <summary>The polls with their survey contexts, samples, unique codes and quotas.</summary>
        public List<Poll> Polls { get; set; } = new();
        /// <summary>Known respondents by mobile number.</summary>
        public List<Respondent> Respondents { get; set; } = new();
        /// <summary>App languages (api/config/language/{app}).</summary>
        public JsonArray Languages { get; set; } = new();
        /// <summary>Survey languages (api/config/surveylanguages, api/config/languages).</summary>
        public JsonArray SurveyLanguages { get; set; } = new();
        /// <summary>Translations: culture → key → text.</summary>
        public Dictionary<string, Dictionary<string, string>> Translations { get; set; } = new();
        /// <summary>When the translations last changed (for the "since" filter).</summary>
        public DateTime TranslationsModified { get; set; }
        /// <summary>The latest app version: Version, UpdateType, Message.</summary>
        public JsonObject AppVersion { get; set; } = new();
        /// <summary>The recording settings the app stores as record.config.</summary>
        public JsonObject AudioConfig { get; set; } = new();
        /// <summary>Cash-out methods with their price points and fees.</summary>
        public JsonArray CashOutModes { get; set; } = new();
        /// <summary>Billing transactions of every interviewer (credits and cash-outs).</summary>
        public List<JsonObject> Transactions { get; set; } = new();
        /// <summary>Saved bank details (one per interviewer).</summary>
        public List<JsonObject> BankDetails { get; set; } = new();
        /// <summary>Case logs of every interviewer (EnumeratorId names the owner).</summary>
        public List<JsonObject> CaseLogs { get; set; } = new();
        /// <summary>Quality-check assignments: QcUserId, PollId, Title, Interviews.</summary>
        public List<JsonObject> QualityChecks { get; set; } = new();
        /// <summary>Quality-check notes saved by supervisors.</summary>
        public List<JsonObject> QualityNotes { get; set; } = new();

        /// <summary>Places for the address lookup: country, countryCode, countryCodeISO3, countrySubdivision, municipality, lat, lon.</summary>
        public List<JsonObject> Places { get; set; } = new();
        /// <summary>The REST base address (http://127.0.0.1:port), set at start; upload addresses point under it.</summary>
        public string RestBase { get; set; }

        /// <summary>Issued session tokens → UserId.</summary>
        public Dictionary<string, string> Tokens { get; } = new();
        /// <summary>Confirmation codes issued per e-mail.</summary>
        public Dictionary<string, string> Codes { get; } = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>Couch documents by "database/_id".</summary>
        public Dictionary<string, JsonObject> Couch { get; } = new();
        /// <summary>Uploaded files (media, resumes, call recordings) by name.</summary>
        public Dictionary<string, byte[]> Files { get; } = new();
        /// <summary>Support messages, recovery submissions and calls-info documents, in arrival order.</summary>
        public List<JsonObject> Inbox { get; } = new();

        /// <summary>Reads the seed file.</summary>
        public static Store Load(string path) => JsonSerializer.Deserialize<Store>(File.ReadAllText(path), Json);

        /// <summary>Issues the session token of a user, the one it already has if any.</summary>
        public string IssueToken(User user)
        {
            // One session token per user: logging in again (e.g. the password re-check before a cash-out) gives the same token.
            var token = Tokens.FirstOrDefault(t => t.Value == user.UserId).Key ?? Guid.NewGuid().ToString("N");
            Tokens[token] = user.UserId;
            return token;
        }

        /// <summary>
        /// The user of a request's token: the Authorization value as sent ("Bearer x", "MOBILE x", or a bare token),
        /// or null when the server never issued it.
        /// </summary>
        public User UserOfToken(string authorization)
        {
            var token = (authorization ?? "").Trim();
            var space = token.LastIndexOf(' ');
            if (space >= 0)
            {
                token = token[(space + 1)..];
            }
            return Tokens.TryGetValue(token, out var userId) ? Users.FirstOrDefault(u => u.UserId == userId) : null;
        }

        /// <summary>The user with this e-mail, or null.</summary>
        public User UserByEmail(string email) => Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>The poll with this id, or null.</summary>
        public Poll PollById(long pollId) => Polls.FirstOrDefault(p => p.PollId == pollId);

        /// <summary>The respondent with this number ('+' and spaces ignored) or user id, or null.</summary>
        public Respondent FindRespondent(string mobileNumber, string userId)
        {
            var number = Digits(mobileNumber);
            return Respondents.FirstOrDefault(r => (number != "" && Digits(r.MobileNumber) == number) || (!string.IsNullOrEmpty(userId) && r.UserId == userId));
        }

        /// <summary>The digits of a phone number.</summary>
        public static string Digits(string number) => new string((number ?? "").Where(char.IsDigit).ToArray());

        /// <summary>A page (1-based) of a list.</summary>
        public static List<T> Page<T>(IEnumerable<T> items, int page, int pageSize) =>
            items.Skip(Math.Max(0, page - 1) * (pageSize > 0 ? pageSize : 50)).Take(pageSize > 0 ? pageSize : 50).ToList();

        /// <summary>A string member of a JSON object, its name matched in any case.</summary>
        public static string Str(JsonObject o, string name)
        {
            var node = o?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
            var text = node?.ToJsonString();
            return text != null && text.StartsWith('"') ? JsonSerializer.Deserialize<string>(text) : text;
        }

        /// <summary>A user: login, state, roles, profile and flags.</summary>
        public class User
        {
            /// <summary>Numeric id.</summary>
            public int Id { get; set; }
            /// <summary>The id the app stores (EnumeratorId).</summary>
            public string UserId { get; set; }
            /// <summary>Login e-mail.</summary>
            public string Email { get; set; }
            /// <summary>Password; null until an invited user registers.</summary>
            public string Password { get; set; }
            /// <summary>The registration code a vendor gave a user it did not invite (NotInvited), or null.</summary>
            public string RegistrationCode { get; set; }
            /// <summary>Active, Invited, NotInvited, NoAccess, Inactive or Blocked.</summary>
            public string State { get; set; }
            /// <summary>Roles, e.g. Interviewer, Interview Supervisor.</summary>
            public List<string> Roles { get; set; } = new();
            /// <summary>The user must set a new password.</summary>
            public bool NeedPWReset { get; set; }
            /// <summary>The profile must be filled in.</summary>
            public bool NeedGatherInfo { get; set; }
            /// <summary>The NDA has been accepted.</summary>
            public bool NdaAccepted { get; set; }
            /// <summary>The user sees the billing pages.</summary>
            public bool CanSeeBilling { get; set; }
            /// <summary>Billing currency.</summary>
            public string Currency { get; set; }
            /// <summary>The profile (EnumeratorInfo fields).</summary>
            public JsonObject Profile { get; set; } = new();
        }

        /// <summary>A poll: its catalogue fields, survey context, sample, unique codes and quotas.</summary>
        public class Poll
        {
            /// <summary>Poll id.</summary>
            public long PollId { get; set; }
            /// <summary>Catalogue fields as the app's Poll model names them (without the computed ones).</summary>
            public JsonObject Info { get; set; } = new();
            /// <summary>UserIds the poll is assigned to.</summary>
            public List<string> AssignedTo { get; set; } = new();
            /// <summary>Completes so far.</summary>
            public int TotalCompletes { get; set; }
            /// <summary>The survey context: Poll, Questions.</summary>
            public JsonObject Context { get; set; } = new();
            /// <summary>Sample metadata: SampleSize, SampleAllocationSize, OperatorMinSampleFetch, InterviewerMaxCallAttempts.</summary>
            public JsonObject SampleMetadata { get; set; } = new();
            /// <summary>Sample items: Id, SampleHistoryId, MobileNumber, Demographics, SampleState, AssignedTo.</summary>
            public List<JsonObject> Sample { get; set; } = new();
            /// <summary>Unique codes of the poll; a used one is no longer eligible.</summary>
            public Dictionary<string, bool> UniqueCodes { get; set; } = new();
            /// <summary>Quota definitions: QuotaId, Keys, ExpectedQuota, ActualQuota.</summary>
            public List<JsonObject> Quotas { get; set; } = new();
        }

        /// <summary>A respondent known to the server.</summary>
        public class Respondent
        {
            /// <summary>Mobile number with country code.</summary>
            public string MobileNumber { get; set; }
            /// <summary>The respondent's user id.</summary>
            public string UserId { get; set; }
            /// <summary>Carrier id.</summary>
            public int CarrierId { get; set; }
            /// <summary>Known demographics.</summary>
            public Dictionary<string, string> Demographics { get; set; } = new();
            /// <summary>Blocked respondents are never eligible.</summary>
            public bool Blocked { get; set; }
            /// <summary>Polls the respondent has completed.</summary>
            public List<long> Interviewed { get; set; } = new();
        }
    }
}
