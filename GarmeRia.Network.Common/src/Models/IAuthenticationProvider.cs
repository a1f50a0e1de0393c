namespace GarmeRia.Network.Common.Models
{
    /// <summary>
    /// Gives the token sent as the Authorization of each call.
    /// </summary>
    public interface IAuthenticationProvider
    {
        /// <summary>
        /// The token, or null when there is none.
        /// </summary>
        string Token { get; }
    }
}
