using Xamarin.Forms;

namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// A bordered entry whose text is hidden while IsMasked is true, with rounded corners.
    /// </summary>
    public class EntryMaskable : EntryBordered
    {
        /// <summary>Backs IsMasked.</summary>
        public static readonly BindableProperty IsMaskedProperty = BindableProperty.Create(
            nameof(IsMasked), typeof(bool), typeof(EntryMaskable), false,
            propertyChanged: (b, o, n) => ((EntryMaskable)b).Entry.IsPassword = (bool)n);

        /// <summary>Backs CornerRadius.</summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(
            nameof(CornerRadius), typeof(float), typeof(EntryMaskable), 0f,
            propertyChanged: (b, o, n) => ((EntryMaskable)b).Border.CornerRadius = (float)n);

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
