using Xamarin.Forms;

namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// A single-cell grid (its children lie on top of each other, Body among them) that asks for
    /// at least AtLeast in width, more when its children need it.
    /// </summary>
    public class AtLeastWidthView : Grid
    {
        /// <summary>
        /// Backs AtLeast.
        /// </summary>
        public static readonly BindableProperty AtLeastProperty = BindableProperty.Create(
            nameof(AtLeast), typeof(double), typeof(AtLeastWidthView), 0d,
            propertyChanged: (b, o, n) => ((AtLeastWidthView)b).InvalidateMeasure());

        /// <summary>
        /// Backs Body.
        /// </summary>
        public static readonly BindableProperty BodyProperty = BindableProperty.Create(
            nameof(Body), typeof(View), typeof(AtLeastWidthView), null,
            propertyChanged: (b, o, n) => ((AtLeastWidthView)b).PlaceBody((View)o, (View)n));

        /// <summary>
        /// The least width asked for.
        /// </summary>
        public double AtLeast
        {
            get => (double)GetValue(AtLeastProperty);
            set => SetValue(AtLeastProperty, value);
        }

        /// <summary>
        /// A child set as a property, for XAML and code that set the content this way.
        /// </summary>
        public View Body
        {
            get => (View)GetValue(BodyProperty);
            set => SetValue(BodyProperty, value);
        }

        private void PlaceBody(View oldBody, View newBody)
        {
            if (oldBody != null)
                Children.Remove(oldBody);
            if (newBody != null)
                Children.Add(newBody);
        }

        /// <summary>
        /// The children's size, raised to AtLeast in width.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = base.OnMeasure(widthConstraint, heightConstraint);
            if (size.Request.Width >= AtLeast)
                return size;
            return new SizeRequest(new Size(AtLeast, size.Request.Height), size.Minimum);
        }
    }
}
