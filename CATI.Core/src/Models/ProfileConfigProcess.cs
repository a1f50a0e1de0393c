/*
 * Flags for the profile steps still required, built from an enumerator-info response. The
 * extensions test whether any step is pending and derive an EnumeratorInfo from the same response.
 */
using GarmeRia.Package.Authentication.Network;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.AuthenticationEmail.Network;
using GarmeRia.Package.Survey.Network;
using Newtonsoft.Json;

namespace CATI.Core.Models
{
    public class ProfileConfigProcess
    {
        public bool ResetPassword { get; set; }

        public bool GetProfileInfo { get; set; }

        public bool SignNda { get; set; }
    }

    public static class EnumeratorConfigExtensions
    {
        /// <summary>
        /// True when at least one step is pending; all three false means no profile update is
        /// needed.
        /// </summary>
        public static bool UpdateRequired(this ProfileConfigProcess process)
        {
            return process.ResetPassword || process.GetProfileInfo || process.SignNda;
        }

        /// <summary>
        /// Maps NeedPWReset, NeedGatherInfo and NeedsNda onto ResetPassword, GetProfileInfo and
        /// SignNda respectively.
        /// </summary>
        public static ProfileConfigProcess CreateProfileConfigProcess(this ResponseGetEnumeratorInfo respGetEnumeratorInfo)
        {
            return new ProfileConfigProcess()
            {
                ResetPassword = respGetEnumeratorInfo.NeedPWReset,
                GetProfileInfo = respGetEnumeratorInfo.NeedGatherInfo,
                SignNda = respGetEnumeratorInfo.NeedsNda
            };
        }

        /// <summary>
        /// Casts the response to EnumeratorInfo and returns the result of its Clone.
        /// </summary>
        public static EnumeratorInfo CreateEnumeratorInfo(this ResponseGetEnumeratorInfo respGetEnumeratorInfo)
        {
            return ((EnumeratorInfo)respGetEnumeratorInfo).Clone();
        }
    }
}
