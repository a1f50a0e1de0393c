namespace GarmeRia.Network.Common.Models
{
    /// <summary>
    /// Gives the token sent as the Authorization of each call.
    /// </summary>
    public interface IAuthenticationProvider
    {
        string Token { get; }
    }
}
