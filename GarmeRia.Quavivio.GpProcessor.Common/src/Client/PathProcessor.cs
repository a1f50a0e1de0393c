using System;
using System.Globalization;
using System.Linq;

namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// Evaluates path expressions over the answers of a survey context. A path is a question name
    /// (or a demographic name) and stands for its latest answer. A comparison "path op value"
    /// (op: =, !=, &gt;, &lt;, &gt;=, &lt;=) gives "True" or "False"; comparisons join with " and "
    /// and " or " (and binds first). For example "Age &gt;= 18 and Q2 = yes".
    /// </summary>
    public static class PathProcessor
    {
        private static readonly string[] Operators = { "!=", ">=", "<=", "=", ">", "<" };

        /// <summary>
        /// The value of a path, or "True"/"False" for a condition. An unknown path gives "".
        /// </summary>
        public static string EvaluateExpression(QuavivioSurveyContext context, string expression)
        {
            if (!expression.Contains('=') && !expression.Contains('<') && !expression.Contains('>'))
            {
                return GetValue(context, expression.Trim());
            }

            bool result = expression.Split(" or ", StringSplitOptions.None)
                .Any(any => any.Split(" and ", StringSplitOptions.None).All(term => Compare(context, term)));
            return result.ToString();
        }

        /// <summary>
        /// One comparison; a term with no operator holds when its value is "True".
        /// </summary>
        private static bool Compare(QuavivioSurveyContext context, string term)
        {
            foreach (var op in Operators)
            {
                int at = term.IndexOf(op, StringComparison.Ordinal);
                if (at < 0)
                {
                    continue;
                }

                string left = GetValue(context, term.Substring(0, at).Trim());
                string right = term.Substring(at + op.Length).Trim().Trim('"', '\'');
                bool numbers = double.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out double l)
                    & double.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out double r);
                int order = numbers ? l.CompareTo(r) : string.Compare(left, right, StringComparison.OrdinalIgnoreCase);
                switch (op)
                {
                    case "=": return order == 0;
                    case "!=": return order != 0;
                    case ">": return numbers && order > 0;
                    case "<": return numbers && order < 0;
                    case ">=": return numbers && order >= 0;
                    default: return numbers && order <= 0;
                }
            }
            return "True".Equals(GetValue(context, term.Trim()), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The latest standing answer to the question named path, else the demographic of that
        /// name, else "".
        /// </summary>
        private static string GetValue(QuavivioSurveyContext context, string path)
        {
            var state = context.UserPollState;
            var answer = state.ActiveResponses.LastOrDefault(r => r.State == "Answered" && path.Equals(r.QuestionName, StringComparison.OrdinalIgnoreCase));
            if (answer != null)
            {
                return answer.AnswerText ?? "";
            }
            if (state.UserPollStateDemographics.TryGetValue(path, out string value) || state.UserExistingDemographics.TryGetValue(path, out value))
            {
                return value ?? "";
            }
            return "";
        }
    }
}
