namespace CATI.Core.Models
{
    /// <summary>
    /// The dispositions the interview sets by name when the survey itself asks for a follow-up.
    /// </summary>
    public enum DispositionE
    {
        /// <summary>Call the respondent back later.</summary>
        CallBack,

        /// <summary>No contact was made; revisit the respondent.</summary>
        NoContactRevisit
    }
}
