namespace GarmeRia.UI.Common.ViewModels
{
    /// <summary>
    /// An object paired with the text a list shows for it.
    /// </summary>
    public class ObjectDisplay<T> : NotifyBase
    {
        private string _display;
        private T _object;

        /// <summary>
        /// The text shown.
        /// </summary>
        public string Display
        {
            get => _display;
            set => SetProperty(ref _display, value);
        }

        /// <summary>
        /// The object the text stands for.
        /// </summary>
        public T Object
        {
            get => _object;
            set => SetProperty(ref _object, value);
        }
    }
}
