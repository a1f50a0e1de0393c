using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeRia.Package.Translator
{
    /// <summary>
    /// XAML text from the translator: {lang:TranslateHtml Key=group.key, DefaultText='...'}.
    /// Gives DefaultText when the key has no translation, keeping its markup for an HTML label.
    /// </summary>
    [ContentProperty(nameof(Key))]
    public class TranslateHtml : IMarkupExtension<string>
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
        /// The translated HTML.
        /// </summary>
        public string ProvideValue(IServiceProvider serviceProvider)
        {
            return Translate.GetTranslation(Key, DefaultText, null, false);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
