/*
 * Replaces the native Android text box's default background with a transparent filled rectangle
 * once the Forms Entry is attached, which removes the platform's own background drawable.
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
    public class CustomEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// The Android context comes from the static MainActivity.Instance, so that value must be
        /// set before this constructor runs.
        /// </summary>
        public CustomEntryRenderer() : base(com.garmeria.quaviviointerviewer.MainActivity.Instance) { }

        public CustomEntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                var gd = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.RectShape());
                gd.Paint.Color = Xamarin.Forms.Color.Transparent.ToAndroid();
                gd.Paint.SetStyle(Paint.Style.Fill);
                Control.Background = gd;

            }
        }
    }
}
