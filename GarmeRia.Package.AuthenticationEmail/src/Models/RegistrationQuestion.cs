namespace GarmeRia.Package.AuthenticationEmail.Models
{
    /// <summary>
    /// One answered question of the registration questionnaire, kept in the interviewer's profile.
    /// </summary>
    public class RegistrationQuestion
    {
        /// <summary>
        /// The question, as the profile view names it.
        /// </summary>
        public string Question { get; set; }

        /// <summary>
        /// The key of the chosen answer; empty when the answer was cleared.
        /// </summary>
        public string Answer { get; set; }
    }
}
