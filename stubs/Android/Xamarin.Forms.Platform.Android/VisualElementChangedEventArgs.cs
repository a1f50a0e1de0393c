// Stand-in for Xamarin.Forms.Platform.Android.VisualElementChangedEventArgs.
namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The visual element a renderer showed before and shows now.
    /// </summary>
    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        /// <summary>A change from one element to another.</summary>
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
        {
        }
    }
}
