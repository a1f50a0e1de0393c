namespace CATI.Core.UI.Components
{
    /// <summary>
    /// This language that the user wants to interact with the data.
    /// </summary>
    public interface ILanguageProficiency 
    {
        /// <summary>
        /// The language the proficiency levels refer to, as shown to the user.
        /// </summary>
        string CultureDisplay { get; }

        /// <summary>
        /// The fluency level of the user in terms of listening
        /// </summary>
        string UnderstandingDisplay { get; }

        /// <summary>
        /// The fluency level of the user in terms of speaking
        /// </summary>
        string SpokenDisplay { get; }

        /// <summary>
        /// The fluency level of the user in terms of reading
        /// </summary>
        string ReadingDisplay { get; }

        /// <summary>
        /// The fluency level of the user in terms of writing
        /// </summary>
        string WritingDisplay { get; }

    }
}
