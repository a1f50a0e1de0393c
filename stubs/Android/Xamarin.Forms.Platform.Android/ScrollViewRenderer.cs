// Stand-in for Xamarin.Forms.Platform.Android.ScrollViewRenderer.
namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Shows a ScrollView as a native scroll view.
    /// </summary>
    public class ScrollViewRenderer : global::Android.Views.View
    {
        /// <summary>A renderer in a context.</summary>
        public ScrollViewRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        /// <summary>The scroll view, as its controller.</summary>
        public IScrollViewController Controller { get; private set; }

        /// <summary>Attaches an element.</summary>
        public void SetElement(VisualElement element)
        {
            var old = Controller as VisualElement;
            Controller = element as IScrollViewController;
            OnElementChanged(new VisualElementChangedEventArgs(old, element));
        }

        /// <summary>Called when the element changes.</summary>
        protected virtual void OnElementChanged(VisualElementChangedEventArgs e)
        {
        }
    }
}
