namespace CATI.Core.Models
{
    /// <summary>
    /// Determines the type of user based on how they registered with the software
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// Unknown comes last, so it is not the default value zero; an unset UserType reads as
        /// VendorAssigned.
        /// </summary>
        VendorAssigned,
        Volunteer,
        Unknown,
        /// <summary>
        /// The names the set-password view uses: a new (self-registered) user is a volunteer, an
        /// enumerator is vendor-assigned.
        /// </summary>
        NewUser = Volunteer,
        Enumerator = VendorAssigned,
        /// <summary>
        /// Staff; the profile history view lets it back to the languages step like an enumerator.
        /// </summary>
        Admin = 3
    }
}
