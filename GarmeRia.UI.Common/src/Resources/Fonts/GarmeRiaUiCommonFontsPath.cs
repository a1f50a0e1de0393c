/*
 * Builds font family strings for the bundled Poppins faces and ICOrbital through Font.GetFontPath;
 * each read uses the current Font.NestedPath.
 */
namespace GarmeRia.UI.Common.Resources.Fonts
{
    /// <summary>
    /// Font family strings of the text fonts shipped with GarmeRia.UI.Common, in Font.NestedPath.
    /// </summary>
    public static class GarmeRiaUiCommonFontsPath
    {
        /// <summary>
        /// With the default folder this yields "www/fonts/Poppins-Regular.ttf#Poppins"; every
        /// Poppins face shares that family name and differs only by file.
        /// </summary>
        public static string Poppins => Font.GetFontPath("Poppins-Regular.ttf", "Poppins");
        public static string PoppinsBold => Font.GetFontPath("Poppins-Bold.ttf", "Poppins");
        public static string PoppinsBoldItalic => Font.GetFontPath("Poppins-BoldItalic.ttf", "Poppins");
        public static string PoppinsItalic => Font.GetFontPath("Poppins-Italic.ttf", "Poppins");
        public static string PoppinsLight => Font.GetFontPath("Poppins-Light.ttf", "Poppins");
        public static string PoppinsLightItalic => Font.GetFontPath("Poppins-LightItalic.ttf", "Poppins");
        public static string ICOrbital => Font.GetFontPath("ICOrbital.ttf", "ICOrbital");
    }
}
