/*
 * Holds two plain records keyed by UserPollStateId. PollProgress has a copy constructor that
 * copies all eight of its properties. PollServerStatus carries PollId as a string, where
 * PollProgress uses a long.
 */
using System;

namespace GarmeRia.Package.Survey.Models
{
    public class PollProgress
    {
        /// <summary>
        /// Leaves UpdatedUtc at its default value; only copying sets it here.
        /// </summary>
        public PollProgress() { }

        public PollProgress(PollProgress pollProgress)
        {
            UserPollStateId = pollProgress.UserPollStateId;
            TaskType = pollProgress.TaskType;
            PollId = pollProgress.PollId;
            PollVersion = pollProgress.PollVersion;
            SurveyState = pollProgress.SurveyState;
            FileName = pollProgress.FileName;
            PollStatus = pollProgress.PollStatus;
            UpdatedUtc = pollProgress.UpdatedUtc;
        }

        public virtual string UserPollStateId { get; set; }
        public virtual string TaskType { get; set; }
        public virtual long PollId { get; set; }
        public virtual int PollVersion { get; set; }
        public virtual string SurveyState { get; set; }
        public virtual string FileName { get; set; }
        public virtual PollStatus PollStatus { get; set; }

        public virtual DateTime UpdatedUtc { get; set; }
    }

    public class PollServerStatus
    {
        public string UserPollStateId { get; set; }

        public string PollId { get; set; }

        public string PollState { get; set; }

        public bool IsCreditProcessed { get; set; }
    }
}
