namespace GarmeRia.UI.Common.Resources.Fonts
{
    /// <summary>
    /// Glyphs of the GarmeRiaUICommon icon font, used as text with the font family from
    /// TelriVexUICommonFontPath, and the folder the app keeps its font files in.
    /// </summary>
    public static class Font
    {
        /// <summary>
        /// The font files' folder, relative to the app's assets; "www/fonts" unless the app sets
        /// another with SetNestedPath.
        /// </summary>
        public static string NestedPath { get; private set; } = "www/fonts";

        /// <summary>
        /// Sets the folder of the font files.
        /// </summary>
        public static void SetNestedPath(string nestedPath)
        {
            NestedPath = nestedPath;
        }

        /// <summary>
        /// The font family string for a font file in NestedPath: "folder/file#family".
        /// </summary>
        public static string GetFontPath(string fileName, string fontName)
        {
            return $"{NestedPath}/{fileName}#{fontName}";
        }

        public static readonly string ArrowDown = "\uE900";
        public static readonly string BackIcon = "\uE901";
        public static readonly string BackSmall = "\uE902";
        public static readonly string BulletOpen = "\uE903";
        public static readonly string BulletSelected = "\uE904";
        public static readonly string Check = "\uE905";
        public static readonly string CheckBoxEmpty = "\uE906";
        public static readonly string CheckBoxSelected = "\uE907";
        public static readonly string DownSmall = "\uE908";
        public static readonly string ForwardIcon = "\uE909";
        public static readonly string InfoCircle = "\uE90A";
        public static readonly string Pause = "\uE90B";
        public static readonly string Play = "\uE90C";
        public static readonly string QuestionCircle = "\uE90D";
        public static readonly string Search = "\uE90E";
        public static readonly string X = "\uE90F";
    }
}
