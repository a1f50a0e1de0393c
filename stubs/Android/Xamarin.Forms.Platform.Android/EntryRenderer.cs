// Stand-in for Xamarin.Forms.Platform.Android.EntryRenderer.
namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Shows an Entry as an edit text.
    /// </summary>
    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        /// <summary>A renderer in a context.</summary>
        public EntryRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        /// <summary>Makes an edit text.</summary>
        protected override global::Android.Widget.EditText CreateNativeControl()
        {
            return new global::Android.Widget.EditText(Context);
        }
    }
}
