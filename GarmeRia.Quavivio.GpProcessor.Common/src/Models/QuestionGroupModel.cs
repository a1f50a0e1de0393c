using System.Collections.Generic;

namespace GarmeRia.Quavivio.GpProcessor.Common.Models
{
    /// <summary>
    /// A group of questions (a module).
    /// </summary>
    public class QuestionGroupModel
    {
        /// <summary>
        /// The group id.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// True when the group's questions are asked in random order.
        /// </summary>
        public bool IsRandomQuestions { get; set; }

        /// <summary>
        /// True when the group's questions are anchored (shuffled around fixed ones).
        /// </summary>
        public bool IsAnchored { get; set; }

        /// <summary>
        /// True when the whole group repeats by its loop actions.
        /// </summary>
        public bool IsLoopMerge { get; set; }

        /// <summary>
        /// The loops of the group.
        /// </summary>
        public List<LoopAction> LoopActions { get; set; } = new List<LoopAction>();
    }
}
