using GarmeRia.Network.Common.Models;
using Newtonsoft.Json;

namespace GarmeRia.Package.AuthenticationEmail.Network
{
    /// <summary>
    /// The new session on success; on a 400 the server's reason in <see cref="Message"/>
    /// (e.g. "Invalid ConfirmationCode"), so the body is read whatever the status.
    /// </summary>
    public class ResponseUpdatePassword : ResponseSelfParse
    {
        public string SessionToken { get; set; }
        public string UserId { get; set; }
        public string Message { get; set; }

        public override bool ParseResponse(int httpCode, string body)
        {
            HttpCode = httpCode;
            if (!string.IsNullOrWhiteSpace(body))
            {
                JsonConvert.PopulateObject(body, this);
            }
            return true;
        }
    }
}
