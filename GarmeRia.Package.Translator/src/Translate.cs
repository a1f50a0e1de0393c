using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace GarmeRia.Package.Translator
{
    /// <summary>
    /// The app-wide entry to translations: hands lookups to the translator set with SetTranslator,
    /// falls back to the caller's default text, fills in values and applies the debug flags.
    /// </summary>
    public static class Translate
    {
        private static readonly Regex _breakTags = new Regex(@"<br\s*/?>", RegexOptions.IgnoreCase);
        private static readonly Regex _tags = new Regex(@"<[^>]+>");
        private static readonly Regex _subKeys = new Regex(@"\{\{([^{}]+)\}\}");
        private static List<TranslateDebugFlag> _debugFlags = new List<TranslateDebugFlag>();

        /// <summary>
        /// The translator in use, or null before SetTranslator.
        /// </summary>
        public static ITranslator TranslateObject { get; private set; }

        /// <summary>
        /// Installs the translator every later lookup goes to.
        /// </summary>
        public static void SetTranslator(ITranslator translator)
        {
            TranslateObject = translator;
        }

        /// <summary>
        /// The text for the key, or <paramref name="format"/> when the key has no translation.
        /// Each "#NAME#" is replaced by the value of NAME in <paramref name="values"/>; with
        /// <paramref name="stripHtml"/> the markup is taken out ("&lt;br&gt;" becomes a line
        /// break); with <paramref name="performSubTranslation"/> each "{{key}}" is replaced by
        /// that key's text. With <paramref name="showMissingHighlight"/> false, a text whose key
        /// has no translation is left out of the debug views.
        /// </summary>
        public static string GetTranslation(
            string key,
            string format = null,
            IDictionary<string, string> values = null,
            bool stripHtml = true,
            bool showMissingHighlight = true,
            bool performSubTranslation = false)
        {
            var translated = TranslateObject?.GetTranslation(key);
            var text = translated ?? format ?? string.Empty;
            if (performSubTranslation)
                text = _subKeys.Replace(text, m => GetTranslation(m.Groups[1].Value, m.Value, null, false, false));
            if (values != null)
            {
                foreach (var pair in values)
                    text = text.Replace("#" + pair.Key + "#", pair.Value);
            }
            if (stripHtml && !_debugFlags.Contains(TranslateDebugFlag.ShowHtmlErrors))
                text = _tags.Replace(_breakTags.Replace(text, "\n"), string.Empty);
            if (translated == null && !showMissingHighlight)
                return text;
            return ApplyDebugFlags(key, text);
        }

        /// <summary>
        /// The text for the key or the default text, with no values to fill in.
        /// </summary>
        public static string GetTranslation(string key, string format, bool stripHtml)
        {
            return GetTranslation(key, format, null, stripHtml);
        }

        private static string ApplyDebugFlags(string key, string text)
        {
            if (_debugFlags.Contains(TranslateDebugFlag.ShowKeyOnly))
                return key;
            if (_debugFlags.Contains(TranslateDebugFlag.ShowKeyOnlyDash))
                return new string('-', text.Length);
            if (_debugFlags.Contains(TranslateDebugFlag.ShowKeys))
                text = "[" + key + "] " + text;
            if (_debugFlags.Contains(TranslateDebugFlag.ShowDashes))
                text = "-" + text + "-";
            return text;
        }

        /// <summary>
        /// The culture of the loaded language, or null.
        /// </summary>
        public static string GetLoadedCulture()
        {
            return TranslateObject?.GetLoadedCulture();
        }

        /// <summary>
        /// The loaded language, or null.
        /// </summary>
        public static Language GetLoadedLanguage()
        {
            return TranslateObject?.GetLoadedLanguage();
        }

        /// <summary>
        /// The layout direction of the loaded language; MatchParent when none is loaded.
        /// </summary>
        public static Xamarin.Forms.FlowDirection FlowDirection
        {
            get
            {
                switch (TranslateObject?.GetLoadedLanguageDirection())
                {
                    case LanguageDirection.LeftToRight: return Xamarin.Forms.FlowDirection.LeftToRight;
                    case LanguageDirection.RightToLeft: return Xamarin.Forms.FlowDirection.RightToLeft;
                    default: return Xamarin.Forms.FlowDirection.MatchParent;
                }
            }
        }

        /// <summary>
        /// The texts of the culture as JSON, or null without a translator.
        /// </summary>
        public static string GetTranslationJson(string culture)
        {
            return TranslateObject?.GetTranslationJson(culture);
        }

        /// <summary>
        /// Whether the translator has texts for the culture.
        /// </summary>
        public static bool HasTranslationsForCulture(string culture)
        {
            return TranslateObject?.HasTranslationsForCulture(culture) ?? false;
        }

        /// <summary>
        /// Loads the culture's language; false when it is not supported or there is no translator.
        /// </summary>
        public static Task<bool> SetLanguageAsync(string culture)
        {
            return TranslateObject?.SetLanguageAsync(culture) ?? Task.FromResult(false);
        }

        /// <summary>
        /// Turns one debug view on.
        /// </summary>
        public static void AddDebuggingFlag(TranslateDebugFlag flag)
        {
            if (!_debugFlags.Contains(flag))
                _debugFlags.Add(flag);
        }

        /// <summary>
        /// Turns one debug view off.
        /// </summary>
        public static void RemoveDebuggingFlag(TranslateDebugFlag flag)
        {
            _debugFlags.Remove(flag);
        }

        /// <summary>
        /// Replaces the debug views with the given ones; None entries are dropped.
        /// </summary>
        public static void SetDebuggingFlags(params TranslateDebugFlag[] flags)
        {
            _debugFlags = (flags ?? new TranslateDebugFlag[0])
                .Where(f => f != TranslateDebugFlag.None)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// A copy of the debug views in force.
        /// </summary>
        public static IList<TranslateDebugFlag> GetDebugFlags()
        {
            return _debugFlags.ToList();
        }
    }
}
