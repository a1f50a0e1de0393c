using System;
using System.Threading.Tasks;

namespace CATI.Core.UI.Pages.FinishedInterview
{
    /// <summary>
    /// The model behind the screen shown when an interview ends.
    /// </summary>
    public interface IFinishedInterview
    {
        /// <summary>
        /// Closes the finished interview.
        /// </summary>
        Func<Task> Close { get; set; }
    }
}
