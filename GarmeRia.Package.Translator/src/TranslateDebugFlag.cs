namespace GarmeRia.Package.Translator
{
    /// <summary>
    /// Debug views of the translated texts, set through Translate.SetDebuggingFlags.
    /// </summary>
    public enum TranslateDebugFlag
    {
        /// <summary>Texts as translated.</summary>
        None = 0,
        /// <summary>Every text is wrapped in dashes, so texts that skip the translator stand out.</summary>
        ShowDashes,
        /// <summary>Every text is preceded by its key in brackets.</summary>
        ShowKeys,
        /// <summary>Only the key is shown.</summary>
        ShowKeyOnly,
        /// <summary>Every text is replaced by dashes, so texts that skip the translator stand out.</summary>
        ShowKeyOnlyDash,
        /// <summary>Texts that would have their HTML stripped show the markup instead.</summary>
        ShowHtmlErrors
    }
}
