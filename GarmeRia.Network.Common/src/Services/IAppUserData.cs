/*
 * Declares a read-only contract pairing a user ID with that user's IP response data.
 */
using GarmeRia.Network.Common.Network;

namespace GarmeRia.Network.Common.Services
{
    public interface IAppUserData
    {
        string UserId { get;  }

        ResponseIpData IpData { get; }
    }
}
