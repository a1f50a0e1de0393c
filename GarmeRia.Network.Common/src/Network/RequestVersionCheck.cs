/*
 * Builds a Get request for one app's version information, sending version, language, platform and
 * an optional user id as query parameters.
 */
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using System;

namespace GarmeRia.Network.Common.Network
{
    public class RequestVersionCheck : Request<ResponseVersionCheck>
    {
        public const RequestType TYPE = RequestType.Get;
        private const string GENERIC_PATH = "api/application/version";

        public const string KEY_VERSION = "version";
        public const string KEY_LANG = "language";
        public const string KEY_PLATFORM = "platform";
        public const string KEY_USER_ID = "userId";

        string App { get; }

        public RequestVersionCheck(string app, int version, string lang, string platform, string userId = null) : base(TYPE, GENERIC_PATH)
        {
            App = app ?? throw new ArgumentNullException(nameof(app));
            AddParameter(KEY_VERSION, version);
            AddParameter(KEY_LANG, lang);
            AddParameter(KEY_PLATFORM, platform);
            if (!string.IsNullOrEmpty(userId))
                AddParameter(KEY_USER_ID, userId);
        }

        /// <summary>
        /// Replaces the path given to the base, so GetUri uses api/application/{App}/version; for
        /// app "demo" that is api/application/demo/version. The base constructor still needs a
        /// non-blank path, which GENERIC_PATH supplies.
        /// </summary>
        public override string Path => $"api/application/{App}/version";
    }

    public class ResponseVersionCheck : Response
    {
        public int Version { get; set; }
        public UpdateType UpdateType { get; set; }
        public string Message { get; set; }
    }
}
