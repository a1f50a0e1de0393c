/*
 * When the picker is attached and after each property change, it restyles the native picker: an
 * expand-more arrow goes after the text, and the background becomes a transparent rectangle padded
 * from the element's margin.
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
using System.ComponentModel;

namespace CATI.Driod.UI.Renderers
{
    public class CustomPickerRenderer : PickerRenderer
    {
        public CustomPickerRenderer() : base(com.garmeria.quaviviointerviewer.MainActivity.Instance) { }
        public CustomPickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            SetControlStyle();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Runs after every property change, so the icon and the background drawable are
            // rebuilt each time.
            SetControlStyle();
        }
        private void SetControlStyle()
        {
            var imgDrawable = ContextCompat.GetDrawable(Context, CATI.Droid.Resource.Drawable.ic_baseline_expand_more_24);
            // Relative placement puts the arrow on the end side, which is the left side in
            // right-to-left layouts.
            Control?.SetCompoundDrawablesRelativeWithIntrinsicBounds(null, null, imgDrawable, null);
            SetBackgroudBorderShape();
        }

        private void SetBackgroudBorderShape()
        {
            if (Control != null)
            {
                var gd = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.RectShape());
                gd.Paint.Color = Xamarin.Forms.Color.Transparent.ToAndroid();
                gd.Paint.SetStyle(Paint.Style.Fill);
                // Left padding stays 0, and the other sides copy the margin truncated to int, so a
                // margin of (8, 4.5, 8, 4) gives padding 0, 4, 8, 4.
                var leftPadding = 0;
                var topPadding = (int)Element.Margin.Top;
                var rightPadding = (int)Element.Margin.Right;
                var bottomPadding = (int)Element.Margin.Bottom;
                gd.SetPadding(leftPadding, topPadding, rightPadding, bottomPadding);

                Control.Background = gd;

            }
        }
    }
}
