namespace GarmeRia.Package.Translator
{
    /// <summary>
    /// The writing direction of a language; Unknown when no language is loaded.
    /// </summary>
    public enum LanguageDirection
    {
        Unknown = 0,
        LeftToRight,
        RightToLeft
    }
}
