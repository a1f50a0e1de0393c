using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarmeRia.Package.AuthenticationEmail.Models
{
    /// <summary>
    /// The interviewer's profile as the server sends it (api/enumerator/info) and the app keeps it
    /// in key-value storage; the profile views fill it in and send it back (api/enumerator/saveprofile).
    /// </summary>
    public class EnumeratorInfo
    {
        /// <summary>
        /// The server's numeric id of the interviewer.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// The interviewer's id used in requests (the enumerator id).
        /// </summary>
        public string UserId { get; set; }

        public string Email { get; set; }

        public string FullName { get; set; }

        public string Gender { get; set; }

        public string Country { get; set; }

        public string Region { get; set; }

        /// <summary>
        /// The currency the interviewer is paid in.
        /// </summary>
        public string Currency { get; set; }

        public string TaxId { get; set; }

        /// <summary>
        /// Decimal places to show, per currency.
        /// </summary>
        public Dictionary<string, int> DisplayPrecisionPoints { get; set; }

        /// <summary>
        /// The roles the server grants, e.g. "Interviewer", "Interview Supervisor", "Interview Manager".
        /// </summary>
        public IList<string> Roles { get; set; }

        /// <summary>
        /// The roles the interviewer chose when registering.
        /// </summary>
        public IList<string> RegistrationRoles { get; set; }

        /// <summary>
        /// The answers to the registration questionnaire.
        /// </summary>
        public IList<RegistrationQuestion> RegistrationQuestions { get; set; }

        /// <summary>
        /// The survey languages the interviewer declared, with skill levels.
        /// </summary>
        public IList<AppLanguage> AppLanguages { get; set; }

        /// <summary>
        /// The languages the interviewer's teams assigned.
        /// </summary>
        public IList<Language> Languages { get; set; }

        /// <summary>
        /// The teams (accounts) the interviewer is assigned to.
        /// </summary>
        public IList<long> AccountIds { get; set; }

        public bool CanSeeBilling { get; set; }

        /// <summary>
        /// False once the server reports the account inactive; a new profile counts as active.
        /// </summary>
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// True once the server reports the account blocked.
        /// </summary>
        public bool IsBlacklisted { get; set; }

        /// <summary>
        /// A deep copy holding only the profile's own fields, also when called on a subclass such
        /// as a server response.
        /// </summary>
        public EnumeratorInfo Clone()
        {
            return JsonConvert.DeserializeObject<EnumeratorInfo>(JsonConvert.SerializeObject(this));
        }
    }
}
