/*
 * Tests the static Translate helper, which keeps one translator and a set of debug flags for the
 * whole process. The test therefore installs its translator and resets the flags before asserting.
 * Markup extensions and GetTranslation look a key up in the translator and fall back to the
 * default text. Placeholder values, nested keys, markup removal, flow direction and each debug
 * view are then checked in turn.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeRia.Package.Translator;
using Xamarin.Forms.Xaml;
using Xunit;

namespace CATI.Tests.UI
{
    /// <summary>
    /// Texts come from the translator when the key has a translation and from the default text
    /// otherwise; values, markup and the debug views are applied on the way.
    /// </summary>
    public class TranslateTests
    {
        /// <summary>
        /// A translator holding one language's texts in memory.
        /// </summary>
        private class MemoryTranslator : ITranslator
        {
            private readonly Dictionary<string, string> _texts;
            public MemoryTranslator(Dictionary<string, string> texts) { _texts = texts; }
            /// <summary>
            /// A missing key gives null, while HasTranslation reports whether the key is present.
            /// </summary>
            public string GetTranslation(string key) => _texts.TryGetValue(key, out var t) ? t : null;
            public bool HasTranslation(string key) => _texts.ContainsKey(key);
            public string GetLoadedCulture() => "fr";
            public Language GetLoadedLanguage() => new Language { Culture = "fr" };
            /// <summary>
            /// Right-to-left here lets the test check that Translate.FlowDirection follows the
            /// loaded language.
            /// </summary>
            public LanguageDirection GetLoadedLanguageDirection() => LanguageDirection.RightToLeft;
            public List<Language> GetSupportedLanguages() => new List<Language> { GetLoadedLanguage() };
            public string GetTranslationJson() => null;
            public string GetTranslationJson(string culture) => null;
            public bool HasTranslationsForCulture(string culture) => culture == "fr";
            public Task<bool> SetLanguageAsync(string culture) => Task.FromResult(culture == "fr");
            public bool IsReady() => true;
        }

        /// <summary>
        /// The extensions are called with no service provider and return the text as a string.
        /// </summary>
        private static string Provide(IMarkupExtension extension) => (string)extension.ProvideValue(null);

        [Fact]
        public void TranslationsFallBackToTheDefaultTextAndApplyValuesMarkupAndDebugViews()
        {
            Translate.SetTranslator(new MemoryTranslator(new Dictionary<string, string>
            {
                { "dialog.ok", "D'accord" },
                { "dialog.copied", "<b>#TEXT#</b> copié" },
                { "common.start", "Démarrer" },
            }));
            // The flags are static and outlive other tests, so they are cleared first.
            Translate.SetDebuggingFlags(TranslateDebugFlag.None);

            Assert.Equal("D'accord", Provide(new TranslateString { Key = "dialog.ok", DefaultText = "OK" }));
            // The key has no translation, so the default text is returned unchanged.
            Assert.Equal("Cancel", Provide(new TranslateString { Key = "dialog.cancel", DefaultText = "Cancel" }));
            Assert.Equal("<b>Yes</b>", Provide(new TranslateHtml { Key = "dialog.yes", DefaultText = "<b>Yes</b>" }));
            // #TEXT# is replaced by the value "12", and by default the markup is removed, so
            // "<b>12</b> copié" becomes "12 copié".
            Assert.Equal("12 copié", Translate.GetTranslation("dialog.copied", "x", new Dictionary<string, string> { { "TEXT", "12" } }));
            // Passing false keeps the markup in the result.
            Assert.Equal("<b>12</b> copié", Translate.GetTranslation("dialog.copied", "x", new Dictionary<string, string> { { "TEXT", "12" } }, false));
            // "hint" has no translation, so the default text is used, and {{common.start}} in it
            // is replaced by the translation "Démarrer".
            Assert.Equal("Press Démarrer", Translate.GetTranslation("hint", "Press {{common.start}}", performSubTranslation: true));
            Assert.Equal(Xamarin.Forms.FlowDirection.RightToLeft, Translate.FlowDirection);

            Translate.AddDebuggingFlag(TranslateDebugFlag.ShowKeyOnly);
            // With ShowKeyOnly set, the key is returned in place of the text.
            Assert.Equal("dialog.ok", Translate.GetTranslation("dialog.ok", "OK"));
            // With showMissingHighlight false, a missing key still gives its default text under
            // ShowKeyOnly.
            Assert.Equal("Cancel", Translate.GetTranslation("dialog.cancel", "Cancel", showMissingHighlight: false));
            Translate.RemoveDebuggingFlag(TranslateDebugFlag.ShowKeyOnly);
            Translate.SetDebuggingFlags(TranslateDebugFlag.ShowKeys, TranslateDebugFlag.ShowDashes);
            // ShowKeys prefixes "[key] " and ShowDashes wraps the result in dashes.
            Assert.Equal("-[dialog.ok] D'accord-", Translate.GetTranslation("dialog.ok", "OK"));
            // The flags come back in the order they were set.
            Assert.Equal(new[] { TranslateDebugFlag.ShowKeys, TranslateDebugFlag.ShowDashes }, Translate.GetDebugFlags());
            // An array with a single zero-valued element leaves no flag reported.
            Translate.SetDebuggingFlags(new TranslateDebugFlag[1]);
            Assert.Empty(Translate.GetDebugFlags());
        }
    }
}
