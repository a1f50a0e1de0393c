namespace GarmeRia.UI.Common.Models
{
    /// <summary>
    /// An item of a picker list paired with the text the list shows for it.
    /// </summary>
    public class ListDisplayTemplate<T>
    {
        /// <summary>
        /// Pairs <paramref name="item"/> with its shown text.
        /// </summary>
        public ListDisplayTemplate(T item, string display)
        {
            Item = item;
            Display = display;
        }

        /// <summary>
        /// The item the text stands for.
        /// </summary>
        public T Item { get; }

        /// <summary>
        /// The text shown.
        /// </summary>
        public string Display { get; }

        /// <summary>
        /// The shown text; pickers show an item by its ToString.
        /// </summary>
        public override string ToString()
        {
            return Display;
        }
    }
}
