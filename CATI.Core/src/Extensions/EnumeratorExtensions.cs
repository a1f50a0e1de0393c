using System;
using System.Collections.Generic;
using System.Linq;
using CATI.Core.UI.Components;

namespace CATI.Core.Extensions
{
    /// <summary>
    /// Converts between answer keys stored in RegistrationQuestions and positions in an answer set
    /// shown by the UI.
    /// </summary>
    public static class EnumeratorExtensions
    {
        /// <summary>
        /// get the index of the registration question from the enumerator info
        /// </summary>
        /// <param name="info">enumerator info</param>
        /// <param name="question">the registration question</param>
        /// <param name="answerSet">the answer set for the question used to find the index in the enumerator's answer</param>
        /// <returns>-1 if no answer </returns>
        public static int GetRegistrationQuestionAnswerIndex(this GarmeRia.Package.AuthenticationEmail.Models.EnumeratorInfo info
            , string question
            , IList<KeyTranslation> answerSet)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info cannot be null");
            }
            if (info.RegistrationQuestions == null)
            {
                throw new ArgumentException("EnumeratorInfo must have a list for RegistrationQuestions");
            }
            if (string.IsNullOrEmpty(question))
            {
                throw new ArithmeticException("question cannot be null or empty");
            }
            if (answerSet == null)
            {
                throw new ArgumentNullException("answerSet cannot be null");
            }
            // Returns -1 when the question is absent, its answer is null, or the stored key is not
            // in answerSet. Matching is exact and case-sensitive, and the first match wins.
            int retVal = -1;
            var regQuestion = info.RegistrationQuestions.FirstOrDefault(rq => question.Equals(rq.Question));
            if (regQuestion?.Answer != null)
            {
                var answer = answerSet.FirstOrDefault(ans => regQuestion.Answer.Equals(ans.Key));
                if (answer != null)
                {
                    retVal = answerSet.IndexOf(answer);
                }
            }
            return retVal;
        }

        /// <summary>
        /// saves the answer selection to a the matching registration question
        /// </summary>
        /// <param name="info">the enumerator config info</param>
        /// <param name="question">the registration question</param>
        /// <param name="selection">the selection from the answer set. This is the default of -1 means no answer selected</param>
        ///<param name="answerSet">the answer set from which the index (selection) came from</param>
        public static void SaveRegistrationQuestionAnswer(this GarmeRia.Package.AuthenticationEmail.Models.EnumeratorInfo info
            , string question
            , int selection
            , IList<KeyTranslation> answerSet)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info cannot be null");
            }
            if (info.RegistrationQuestions == null)
            {
                throw new ArgumentException("EnumeratorInfo must have a list for RegistrationQuestions");
            }
            if (string.IsNullOrEmpty(question))
            {
                throw new ArithmeticException("question cannot be null or empty");
            }
            if (answerSet == null)
            {
                throw new ArgumentNullException("answerSet cannot be null");
            }
            // A selection past the end is logged and ignored, and the stored answer stays as it
            // was. Negative selections are handled below.
            if (selection >= answerSet.Count)
            {
                GarmeRia.Core.Log.Critical($"{nameof(selection)} cannot be equal to or higher than the answer set count {answerSet.Count}. Selection {selection} and Question '{question}'");
                return;
            }
            var regQuestion = info.RegistrationQuestions.FirstOrDefault(rq => question.Equals(rq.Question));
            // An unknown question is appended even when the selection is negative. Clearing an
            // absent question still adds an entry with no answer.
            if (regQuestion == null)
            {
                regQuestion = new GarmeRia.Package.AuthenticationEmail.Models.RegistrationQuestion() { Question = question };
                info.RegistrationQuestions.Add(regQuestion);
            }
            // A negative selection sets an existing answer to an empty string rather than null. An
            // answer that is already null stays null.
            if (selection >= 0)
            {
                regQuestion.Answer = answerSet[selection].Key;
            }
            else if (selection < 0 && regQuestion?.Answer != null)
            {
                regQuestion.Answer = "";
            }
        }
    }
}
