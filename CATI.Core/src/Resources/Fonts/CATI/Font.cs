/*
 * Names the CATI icon font file and family, and maps icon names to Private Use Area characters
 * that the font draws, so a label set to this font shows the matching glyph for one of these
 * strings. Phone and MenuItemCallback hold the same character and so render the same icon.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace CATI.Core.Resources.Fonts.CATI
{
    public static class Font
    {
        /// <summary>
        /// These must match the literals in CATIFontPath; FONT_NAME is the family written after the
        /// # in Android and UWP font references.
        /// </summary>
        public const string FILE_NAME = "CATI.ttf";
        public const string FONT_NAME = "cati";

        // August 2023 - icon fonts
        public static readonly string CompanyLogo = "\uE900"; // 0xE900
        public static readonly string AppLogo_0 = "\uE901"; // 0xE901
        public static readonly string AppLogo_1 = "\uE902"; // 0xE902
        public static readonly string AppLogo_2 = "\uE903"; // 0xE903
        public static readonly string AppLogo_3 = "\uE904"; // 0xE904

        public static readonly string MenuItemMenu = "\uE911"; // 0xE911
        public static readonly string MenuItemCaselog = "\uE912"; // 0xE912
        public static readonly string MenuItemCallback = "\uE913"; // 0xE913
        public static readonly string MenuItemStats = "\uE914"; // 0xE914
        public static readonly string MenuItemSettings = "\uE915"; // 0xE915
        public static readonly string MenuItemBilling = "\uE916"; // 0xE916
        public static readonly string ChangeLanguage = "\uE917"; // 0xE917
        public static readonly string CloseCircle = "\uE919"; // 0xE919
        public static readonly string CopyPaste = "\uE905"; // 0xE905

        public static readonly string AddCircle = "\uE91B"; // 0xE91B

        public static readonly string Phone = "\uE913"; // 0xE913
        public static readonly string User = "\uE9A0"; // 0xE9A0
        public static readonly string About = "\uE9A1"; // 0xE9A1
        public static readonly string Privacy = "\uE9A2"; // 0xE9A2
        public static readonly string Permissions = "\uE9A3"; // 0xE9A3
        public static readonly string Contact = "\uE9A4"; // 0xE9A4
        public static readonly string LogOut = "\uE9A5"; // 0xE9A5
    }
}
