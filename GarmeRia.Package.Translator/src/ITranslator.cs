using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeRia.Package.Translator
{
    /// <summary>
    /// A source of translated texts for one loaded language at a time; Translate hands every
    /// lookup to the translator set with Translate.SetTranslator.
    /// </summary>
    public interface ITranslator
    {
        /// <summary>
        /// The text for the key in the loaded language, or null when there is none.
        /// </summary>
        string GetTranslation(string key);

        /// <summary>
        /// Whether the loaded language has a text for the key.
        /// </summary>
        bool HasTranslation(string key);

        /// <summary>
        /// The culture of the loaded language, or null when none is loaded.
        /// </summary>
        string GetLoadedCulture();

        /// <summary>
        /// The loaded language, or null when none is loaded.
        /// </summary>
        Language GetLoadedLanguage();

        /// <summary>
        /// The writing direction of the loaded language.
        /// </summary>
        LanguageDirection GetLoadedLanguageDirection();

        /// <summary>
        /// Every language this translator has texts for.
        /// </summary>
        List<Language> GetSupportedLanguages();

        /// <summary>
        /// The loaded language's texts as a JSON object of key to text.
        /// </summary>
        string GetTranslationJson();

        /// <summary>
        /// The texts of the given culture as a JSON object of key to text.
        /// </summary>
        string GetTranslationJson(string culture);

        /// <summary>
        /// Whether the culture, or its base culture, can be translated.
        /// </summary>
        bool HasTranslationsForCulture(string culture);

        /// <summary>
        /// Loads the language of the culture; false when it is not supported.
        /// </summary>
        Task<bool> SetLanguageAsync(string culture);

        /// <summary>
        /// Whether a language and its texts are loaded.
        /// </summary>
        bool IsReady();
    }
}
