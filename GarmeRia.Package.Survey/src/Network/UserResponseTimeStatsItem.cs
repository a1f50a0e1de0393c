/*
 * Holds response-time statistics for one combination of poll method, task type, question type and
 * language.
 */
using System;

namespace GarmeRia.Package.Survey.Network
{
    public class UserResponseTimeStatsItem
    {
        public long Id { get; set; }

        public long ResponseCount { get; set; }

        public double AvgResponseTime { get; set; }

        public double StdDevResponseTime { get; set; }

        public double MinLOIResponseTime { get; set; }

        public double MaxLOIResponseTime { get; set; }

        /// <summary>
        /// Both dates default to local time at construction, not UTC, and keep that value unless
        /// deserialization sets one.
        /// </summary>
        public DateTime CreatedDate { get; set; } = DateTime.Now;

        public DateTime ModifiedDate { get; set; } = DateTime.Now;

        public string PollMethodType { get; set; } = string.Empty;
        public string TaskType { get; set; } = string.Empty;

        public string QuestionType { get; set; } = string.Empty;
        public string Language { get; set; } = string.Empty;
        /// <summary>
        /// Joins the four strings with dashes, so "A", "B", "C", "en" gives "A-B-C-en" and the
        /// empty defaults give "---".
        /// </summary>
        public string Key
        {
            get
            {
                return string.Join("-", PollMethodType, TaskType, QuestionType, Language);
            }
        }
    }
}
