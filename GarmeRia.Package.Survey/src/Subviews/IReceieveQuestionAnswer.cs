using System;
using System.Collections.Generic;

namespace GarmeRia.Package.Survey.Subviews
{
    /// <summary>
    /// The page controller that receives what the survey's question subviews send back: an
    /// answer, a request for the previous question, a close, or a dialog to show to the user.
    /// </summary>
    public interface IReceieveQuestionAnswer
    {
        /// <summary>
        /// Takes the answer to the current question with its metadata.
        /// </summary>
        Action<string, IDictionary<string, string>> ReceiveAnswer { get; }

        /// <summary>
        /// Goes back to the previous question.
        /// </summary>
        Action ReceivePreviousRequest { get; }

        /// <summary>
        /// Closes the survey mid-way with the given close state.
        /// </summary>
        Action<string> CloseSurvey { get; }

        /// <summary>
        /// Shows a one-button dialog.
        /// </summary>
        void AppUserDialog(string title, string message, string ok, Action okAction, Action closeAction);

        /// <summary>
        /// Shows a two-button dialog.
        /// </summary>
        void AppUserDialog(string title, string message, string yes, Action yesAction, string no, Action noAction, Action closeAction);
    }
}
