namespace GarmeRia.Network.Common.Models
{
    /// <summary>
    /// Where the app's calls go and who makes them: the REST base address, the gRPC endpoint, the
    /// application key and the signed-in user.
    /// </summary>
    public interface INetworkSettings
    {
        string ApiEndpoint { get; set; }

        string gRPCEndpoint { get; set; }

        IAuthenticationProvider AuthProvider { get; }

        string ApplicationKey { get; }

        string Token { get; }

        string UserId { get; }
    }
}
