using System.Threading.Tasks;

namespace CATI.Core.Services
{
    /// <summary>
    /// A single step of the startup sequence; a false result from LoadAsync marks the step as
    /// failed.
    /// </summary>
    public interface ILoadStep
    {
        /// <summary>
        /// Performs this load step's action.
        /// </summary>
        /// <returns>true if the step succeeded; false otherwise.</returns>
        Task<bool> LoadAsync();

        /// <summary>
        /// Text shown to the user while this step is running.
        /// </summary>
        string GetMessage();

        /// <summary>
        /// Get the translation for the message that should be displayed if this LoadStep fails.
        /// </summary>
        string GetFailureTranslation();
    }
}
