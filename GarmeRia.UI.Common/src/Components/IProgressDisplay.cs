namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// Something that shows how far a task has come.
    /// </summary>
    public interface IProgressDisplay
    {
        /// <summary>
        /// Shows the progress, a fraction from 0 to 1.
        /// </summary>
        void UpdateProgress(double progress);
    }
}
