using Xamarin.Forms;

namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// A picker whose Done and Cancel buttons take the given (translated) texts.
    /// </summary>
    public class PickerTranslatable : Picker
    {
        /// <summary>
        /// Backs DoneButtonText.
        /// </summary>
        public static readonly BindableProperty DoneButtonTextProperty = BindableProperty.Create(
            nameof(DoneButtonText), typeof(string), typeof(PickerTranslatable), "Done");

        /// <summary>
        /// Backs CancelButtonText.
        /// </summary>
        public static readonly BindableProperty CancelButtonTextProperty = BindableProperty.Create(
            nameof(CancelButtonText), typeof(string), typeof(PickerTranslatable), "Cancel");

        /// <summary>
        /// The text of the button that accepts the choice.
        /// </summary>
        public string DoneButtonText
        {
            get => (string)GetValue(DoneButtonTextProperty);
            set => SetValue(DoneButtonTextProperty, value);
        }

        /// <summary>
        /// The text of the button that closes the picker without a choice.
        /// </summary>
        public string CancelButtonText
        {
            get => (string)GetValue(CancelButtonTextProperty);
            set => SetValue(CancelButtonTextProperty, value);
        }
    }
}
