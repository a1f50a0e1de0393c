namespace GarmeRia.UI.Common.Models
{
    /// <summary>
    /// A key of a picker list paired with the text the list shows for it.
    /// </summary>
    public class KeyDisplay<T>
    {
        /// <summary>
        /// Pairs <paramref name="key"/> with its shown text.
        /// </summary>
        public KeyDisplay(T key, string display)
        {
            Key = key;
            Display = display;
        }

        /// <summary>
        /// The key the text stands for.
        /// </summary>
        public T Key { get; }

        /// <summary>
        /// The text shown.
        /// </summary>
        public string Display { get; }
    }
}
