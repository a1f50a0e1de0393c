/*
 * Defines a pluggable sign-in method that authenticates, or checks whether a user is registered,
 * from a dictionary of named keys, and lists the keys it expects. The CheckForKey extension lets a
 * method confirm that a required key was passed, logging a critical message and returning false
 * when it is missing.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GarmeRia.Core;
using GarmeRia.Package.Authentication.Network;

namespace GarmeRia.Package.Authentication
{
    public interface IAuthenticationMethod
    {
        Task<AuthenticationResponse> Authenticate(Dictionary<string, string> keys, CancellationToken? cancelToken = null);
        Task<RegisteredResponse> IsRegistered(Dictionary<string, string> keys);
        IEnumerable<string> GetAllKeys();
    }
    
    public static class IAuthenticationMethodExtensions
    {
        /// <summary>
        /// Only presence is checked, so a key mapped to an empty string or null still passes.
        /// </summary>
        public static bool CheckForKey(this IAuthenticationMethod method, Dictionary<string, string> keyDict, string key)
        {
            if (!keyDict.ContainsKey(key))
            {
                Log.Critical($"Key {key} not passed in the dictionary");
                return false;
            }
            
            return true;
        }
    }
}
