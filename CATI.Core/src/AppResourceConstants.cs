using Xamarin.Forms;

namespace CATI.Core
{
    /// <summary>
    /// These are fixed brand colours. The comment block below lists which colours are approved to
    /// pair with each background or primary colour.
    /// </summary>
    public static class AppResourceConstants
    {
        // Primary Palette
        public static readonly Color PrimaryQuaviVioBlue = Color.FromHex("#4398B6");
        public static readonly Color PrimaryDarkBlue = Color.FromHex("#1C414B");
        public static readonly Color PrimaryDarkGray = Color.FromHex("#464646");
        public static readonly Color PrimaryWhite = Color.FromHex("#FFFFFF");
        public static readonly Color PrimaryGray = Color.FromHex("#808080");
        public static readonly Color PrimaryBlack = Color.FromHex("#000000");
        public static readonly Color PrimaryRed = Color.FromHex("#FF0000");

        // Secondary Palette
        public static readonly Color SecondaryLightBlue = Color.FromHex("#A0D8E5");
        public static readonly Color SecondaryOrange = Color.FromHex("#E67134");
        public static readonly Color SecondaryYellow = Color.FromHex("#FFBA02");
        public static readonly Color SecondaryGray = Color.FromHex("#B5BDBD");
        public static readonly Color SecondaryGreen = Color.FromHex("#3C9A66");

        // Tertiary Palette
        public static readonly Color TertiaryRed = Color.FromHex("#E74C3C");
        public static readonly Color TertiaryPurple = Color.FromHex("#946790");
        public static readonly Color TertiaryGreen = Color.FromHex("#0C5D56");
        public static readonly Color TertiaryLightGreen = Color.FromHex("#4CAF50");
        public static readonly Color TertiaryOrangeYellow = Color.FromHex("#F4B944");

        // Extra (button colors)
        public static readonly Color ExtraUnselectedButton = Color.FromHex("#0BBCE5");
        public static readonly Color ExtraSelectedButton = Color.FromHex("#0C6C85");

        // Approved Combinations

        // Background = Dark Blue, Light Blue, Yellow, Orange, Black, White, Red
        // Primary Blue = Light Blue, Yellow, Orange
        // Primary Light Blue = Dark Blue, Yellow, Orange, Black
        // Primary Yellow = Dark Blue, Orange, White Gold, Rust, Yellow, Black
        // Primary Orange = Yellow, Black
        // Primary Gray = Dark Blue, Orange, Yellow, White
        // Primary Green = Light Blue, Yellow, Orange

        // UI Components
        public static readonly Color ButtonColor = SecondaryYellow;
        public static readonly Color ButtonDisabledColor = SecondaryGray;
        public static readonly Color ButtonNotPreferredColor = SecondaryGray;
        public static readonly Color ButtonProceedColor = SecondaryGreen;

        /// <summary>
        /// These are resource-dictionary keys looked up at runtime, for example by SplashPage.
        /// Renaming one without renaming the resource makes lookups fall back to a default.
        /// </summary>
        public const string APP_BACKGROUND_COLOR_KEY = "AppBackgroundColor";
        public static readonly Color APP_BACKGROUND_COLOR_DEFAULT = Color.White;

        public const string APP_HEADER_FOOTER_COLOR_KEY = "HeaderFooterBackgroundColor";
        /// <summary>
        /// Color.DarkBlue is the named Xamarin colour, not PrimaryDarkBlue from the palette above.
        /// </summary>
        public static readonly Color APP_HEADER_FOOTER_COLOR_DEFAULT = Color.DarkBlue;
    }
}
