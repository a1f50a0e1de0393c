/*
 * Turns a font name written in XAML into a font path from GarmeRiaUiCommonFontsPath. The loader
 * sets Name and then calls ProvideValue, which matches Name against the known members and
 * otherwise returns the regular Poppins path.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarmeRia.UI.Common.Resources.Fonts;

namespace CATI.Core.Resources.Fonts
{
    /// <summary>
    /// Lets XAML pass the font name positionally, for example {font:TelriVexUICommonFontPath
    /// PoppinsBold}.
    /// </summary>
    [ContentProperty("Name")]
    [Preserve(AllMembers = true)]
    public class TelriVexUICommonFontPath : IMarkupExtension
    {
        public TelriVexUICommonFontPath()
        {
        }

        public string Name { get; set; }

        /// <summary>
        /// serviceProvider is not read, so the result depends only on Name.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // The default means a null, empty or misspelled Name quietly yields Poppins instead of
            // raising an error.
            string fontPath = GarmeRiaUiCommonFontsPath.Poppins;

            switch (Name)
            {
                // Labels come from nameof, so Name must equal a member name exactly and
                // case-sensitively: "PoppinsBold" gives the bold path, "poppinsbold" gives
                // Poppins.
                case nameof(GarmeRiaUiCommonFontsPath.PoppinsBold):
                    fontPath = GarmeRiaUiCommonFontsPath.PoppinsBold;
                    break;
                case nameof(GarmeRiaUiCommonFontsPath.PoppinsBoldItalic):
                    fontPath = GarmeRiaUiCommonFontsPath.PoppinsBoldItalic;
                    break;
                case nameof(GarmeRiaUiCommonFontsPath.PoppinsItalic):
                    fontPath = GarmeRiaUiCommonFontsPath.PoppinsItalic;
                    break;
                case nameof(GarmeRiaUiCommonFontsPath.PoppinsLight):
                    fontPath = GarmeRiaUiCommonFontsPath.PoppinsLight;
                    break;
                case nameof(GarmeRiaUiCommonFontsPath.PoppinsLightItalic):
                    fontPath = GarmeRiaUiCommonFontsPath.PoppinsLightItalic;
                    break;
                case nameof(GarmeRiaUiCommonFontsPath.ICOrbital):
                    fontPath = GarmeRiaUiCommonFontsPath.ICOrbital;
                    break;
            }

            return fontPath;
        }
    }
}
