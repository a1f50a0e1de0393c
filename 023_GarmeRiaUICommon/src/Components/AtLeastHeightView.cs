using Xamarin.Forms;

namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// Shows Body and asks for at least AtLeast in height, more when the body needs it.
    /// </summary>
    public class AtLeastHeightView : ContentView
    {
        /// <summary>
        /// Backs AtLeast.
        /// </summary>
        public static readonly BindableProperty AtLeastProperty = BindableProperty.Create(
            nameof(AtLeast), typeof(double), typeof(AtLeastHeightView), 0d,
            propertyChanged: (b, o, n) => ((AtLeastHeightView)b).InvalidateMeasure());

        /// <summary>
        /// Backs Body.
        /// </summary>
        public static readonly BindableProperty BodyProperty = BindableProperty.Create(
            nameof(Body), typeof(View), typeof(AtLeastHeightView), null,
            propertyChanged: (b, o, n) => ((ContentView)b).Content = (View)n);

        /// <summary>
        /// The least height asked for.
        /// </summary>
        public double AtLeast
        {
            get => (double)GetValue(AtLeastProperty);
            set => SetValue(AtLeastProperty, value);
        }

        /// <summary>
        /// The view shown.
        /// </summary>
        public View Body
        {
            get => (View)GetValue(BodyProperty);
            set => SetValue(BodyProperty, value);
        }

        /// <summary>
        /// The body's size, raised to AtLeast in height.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = base.OnMeasure(widthConstraint, heightConstraint);
            if (size.Request.Height >= AtLeast)
                return size;
            return new SizeRequest(new Size(size.Request.Width, AtLeast), size.Minimum);
        }
    }
}
