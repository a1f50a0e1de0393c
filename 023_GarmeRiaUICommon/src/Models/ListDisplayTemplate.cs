namespace GarmeRia.UI.Common.Models
{
    /// <summary>
    /// An item of a picker list with the text shown for it (a picker shows an item's ToString).
    /// </summary>
    public class ListDisplayTemplate<T>
    {
        private readonly string _display;

        /// <summary>
        /// Pairs an item with its text.
        /// </summary>
        public ListDisplayTemplate(T item, string display)
        {
            Item = item;
            _display = display;
        }

        /// <summary>
        /// The item the text stands for.
        /// </summary>
        public T Item { get; }

        /// <summary>
        /// The text shown for the item.
        /// </summary>
        public override string ToString()
        {
            return _display;
        }
    }
}
