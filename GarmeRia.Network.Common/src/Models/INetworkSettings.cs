namespace GarmeRia.Network.Common.Models
{
    /// <summary>
    /// Where the app's calls go and who makes them: the REST base address, the gRPC endpoint, the
    /// application key and the signed-in user.
    /// </summary>
    public interface INetworkSettings
    {
        /// <summary>
        /// Base address of the REST API.
        /// </summary>
        string ApiEndpoint { get; set; }

        /// <summary>
        /// Address of the gRPC services.
        /// </summary>
        string gRPCEndpoint { get; set; }

        /// <summary>
        /// Gives the token of the signed-in user.
        /// </summary>
        IAuthenticationProvider AuthProvider { get; }

        /// <summary>
        /// The app's name as the server knows it.
        /// </summary>
        string ApplicationKey { get; }

        /// <summary>
        /// The current token, or a default one when no user is signed in.
        /// </summary>
        string Token { get; }

        /// <summary>
        /// The signed-in user's id.
        /// </summary>
        string UserId { get; }
    }
}
