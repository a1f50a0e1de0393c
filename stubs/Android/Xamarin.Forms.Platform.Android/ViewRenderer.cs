// Stand-in for Xamarin.Forms.Platform.Android.ViewRenderer: a native view that follows a Forms element.
using System.ComponentModel;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Shows a Forms view through a native control.
    /// </summary>
    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View
        where TView : View
        where TNativeView : global::Android.Views.View
    {
        /// <summary>A renderer in a context.</summary>
        protected ViewRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        /// <summary>The Forms element.</summary>
        public TView Element { get; private set; }

        /// <summary>The native control.</summary>
        public TNativeView Control { get; private set; }

        /// <summary>Attaches an element (detaching the previous one).</summary>
        public void SetElement(TView element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChanged;
            }

            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
            }

            OnElementChanged(new ElementChangedEventArgs<TView>(old, element));
        }

        /// <summary>Called when the element changes; makes the control for a new element.</summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (e.NewElement != null && Control == null)
            {
                Control = CreateNativeControl();
            }
        }

        /// <summary>Called when a property of the element changes.</summary>
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>Makes the native control.</summary>
        protected abstract TNativeView CreateNativeControl();
    }
}
