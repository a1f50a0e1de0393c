// Stand-in for Xamarin.Forms.Platform.Android.PickerRenderer.
namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Shows a Picker as an edit text that opens the choices.
    /// </summary>
    public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText>
    {
        /// <summary>A renderer in a context.</summary>
        public PickerRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        /// <summary>Makes an edit text.</summary>
        protected override global::Android.Widget.EditText CreateNativeControl()
        {
            return new global::Android.Widget.EditText(Context);
        }
    }
}
