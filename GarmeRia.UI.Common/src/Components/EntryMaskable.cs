using Xamarin.Forms;

namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// A bordered entry whose text is hidden while IsMasked is true, with rounded corners. A masked
    /// entry holds a stored value: when the user starts editing it, that value is cleared and
    /// IsMasked turns false, so what is typed is taken.
    /// </summary>
    public class EntryMaskable : EntryBordered
    {
        /// <summary>Backs IsMasked.</summary>
        public static readonly BindableProperty IsMaskedProperty = BindableProperty.Create(
            nameof(IsMasked), typeof(bool), typeof(EntryMaskable), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((EntryMaskable)b).Entry.IsPassword = (bool)n);

        /// <summary>Backs CornerRadius.</summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(
            nameof(CornerRadius), typeof(float), typeof(EntryMaskable), 0f,
            propertyChanged: (b, o, n) => ((EntryMaskable)b).Border.CornerRadius = (float)n);

        /// <summary>
        /// Unmasks the entry when it takes the focus.
        /// </summary>
        public EntryMaskable()
        {
            Entry.Focused += (sender, e) =>
            {
                if (IsMasked)
                {
                    Text = null;
                    IsMasked = false;
                }
            };
        }

        /// <summary>Whether the text is hidden.</summary>
        public bool IsMasked
        {
            get => (bool)GetValue(IsMaskedProperty);
            set => SetValue(IsMaskedProperty, value);
        }

        /// <summary>The roundness of the border's corners.</summary>
        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
