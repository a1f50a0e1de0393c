/*
 * Declares the quota-check upload: a NetUpload to PATH answered by ResponseQuotaCheck, with no
 * parameters added here and 10000 passed as the third base argument.
 */
using GarmeRia.Core;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Survey.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class RequestQuotaCheck : Request<ResponseQuotaCheck>
    {
        public const RequestType TYPE = RequestType.NetUpload;

        public const string PATH = "api/quota/check";

        public RequestQuotaCheck() : base(TYPE, PATH, 10000)
        {

        }
    }
}
