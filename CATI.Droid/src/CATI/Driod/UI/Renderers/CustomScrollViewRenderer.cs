/*
 * Turns off scrollbar fading once a Forms ScrollView is attached, so its scroll bars stay visible
 * instead of fading out.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CATI.Driod.UI.Renderers;
using Android.Content;
using AndroidX.Core.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using static Android.Provider.ContactsContract;

namespace CATI.Driod.UI.Renderers
{
    public class CustomScrollViewRenderer : ScrollViewRenderer
    {
        public CustomScrollViewRenderer() : base(com.garmeria.quaviviointerviewer.MainActivity.Instance) { }
        public CustomScrollViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);
            // The setting is made on this renderer's own view rather than on a child control, and
            // it is skipped while Controller is null.
            if (Controller!=null)
            {
                ScrollbarFadingEnabled = false;
            }
        }
    }
}
