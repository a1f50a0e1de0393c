// Stand-in for the app's backend: app version, languages, translations, server time, IP data and the recording settings.
using System.Globalization;
using System.Text.Json.Nodes;
using Grpc.Core;
using QuaviVio.MobileWeb.gRPCService;

namespace CATI.Server
{
    /// <summary>Configuration routes (no token needed) and the gRPC Config service.</summary>
    public static class MiscApi
    {
        /// <summary>Maps the REST routes.</summary>
        public static void Map(RouteGroupBuilder open, Store store)
        {
            // UpdateType: Forced when the app is older than minimumVersion, Optional when older than the latest, else None.
            open.MapGet("api/application/{app}/version", (int version) => PollsApi.Locked(store, () =>
            {
                var latest = (int)store.AppVersion["version"];
                var type = version < (int)store.AppVersion["minimumVersion"] ? "Forced" : version < latest ? "Optional" : "None";
                return Results.Ok(new { version = latest, updateType = type, message = type == "None" ? null : Store.Str(store.AppVersion, "message") });
            }));
            open.MapGet("api/config/language/{app}", () => PollsApi.Locked(store, () => Results.Ok(store.Languages)));
            open.MapGet("api/config/surveylanguages", () => PollsApi.Locked(store, () => Results.Ok(store.SurveyLanguages)));
            open.MapGet("api/config/languages", () => PollsApi.Locked(store, () => Results.Ok(store.SurveyLanguages)));
            open.MapGet("api/config/localizations/family/{app}", (string since) => PollsApi.Locked(store, () => Results.Ok(Localizations(store, since))));
            open.MapGet("api/config/utcdate", () => Results.Ok(new { date = DateTime.UtcNow }));
            open.MapGet("api/ipdata", (HttpContext c) => Results.Ok(new { ipAddress = c.Connection.RemoteIpAddress?.ToString(), countryCode = "KE", country = "Kenya", isp = "Loopback" }));
            open.MapGet("api/config/audioconfig", () => PollsApi.Locked(store, () => Results.Ok(store.AudioConfig)));
        }

        /// <summary>The translations, or none when nothing changed since the given time ("yyyy-MM-dd H:mm:ss").</summary>
        public static object Localizations(Store store, string since)
        {
            var changed = !DateTime.TryParse(since, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var s)
                || store.TranslationsModified > s;
            return new { resources = changed ? store.Translations : new Dictionary<string, Dictionary<string, string>>() };
        }

        /// <summary>gRPC Config: the family localizations (no token needed: they load before login).</summary>
        public class ConfigGrpc : Config.ConfigBase
        {
            private readonly Store _store;

            /// <summary>Creates the service over the store.</summary>
            public ConfigGrpc(Store store) => _store = store;

            /// <inheritdoc/>
            public override Task<LocalizationsModelResponse> GetFamilyLocalizations(LocalizationsModelRequest request, ServerCallContext context)
            {
                lock (_store)
                {
                    return Task.FromResult(Program.Reply<LocalizationsModelResponse>(Localizations(_store, request.Since)));
                }
            }
        }
    }
}
