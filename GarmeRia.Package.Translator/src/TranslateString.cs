using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeRia.Package.Translator
{
    /// <summary>
    /// XAML text from the translator: {lang:TranslateString Key=group.key, DefaultText='...'}.
    /// Gives DefaultText when the key has no translation, with any markup taken out.
    /// </summary>
    [ContentProperty(nameof(Key))]
    public class TranslateString : IMarkupExtension<string>
    {
        /// <summary>
        /// The translation key, "group.key".
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// The text shown when the key has no translation.
        /// </summary>
        public string DefaultText { get; set; }

        /// <summary>
        /// The translated text.
        /// </summary>
        public string ProvideValue(IServiceProvider serviceProvider)
        {
            return Translate.GetTranslation(Key, DefaultText);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
