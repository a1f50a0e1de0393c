/*
 * Builds platform-specific font references for XAML and code. One resolver turns a font file and
 * family name into the form each platform expects, and small markup extension classes cache that
 * result for particular fonts. Each cache is a static field that is filled on first use and
 * returned afterwards. On any platform other than Android, iOS or UWP the resolver throws, and
 * because nothing is cached then, every later call throws again.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.Resources.Fonts
{
    public static class FontPath
    {
        public const string NESTED_PATH = @"www/fonts";

        /// <summary>
        /// For CATI.ttf and cati, Android gives www/fonts/CATI.ttf#cati, UWP gives
        /// /Assets/www/fonts/CATI.ttf#cati, and iOS gives CATI.
        /// </summary>
        public static string GetFontPath(string fileName, string fontName)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return $"{NESTED_PATH}/{fileName}#{fontName}";
                case Device.iOS:
                    // From https://forums.xamarin.com/discussion/35858/font-family-ios
                    var iOSFileName = fileName;
                    // iOS takes the name without its extension. The text is cut at the first dot,
                    // so SourceSansPro-Regular.otf becomes SourceSansPro-Regular, and a name with
                    // no dot comes back unchanged.
                    if (fileName.Contains("."))
                    {
                        iOSFileName = fileName.Substring(0, fileName.IndexOf('.'));
                    }
                    return iOSFileName;
                case Device.UWP:
                    return $"/Assets/{NESTED_PATH}/{fileName}#{fontName}";
                default:
                    throw new NotSupportedException($"Font Support Not Implemented for {Device.RuntimePlatform} yet, please implement.");
            }
        }
    }

    /// <summary>
    /// Markup extension that supplies the GarmeRiaUICommon font reference, resolved through
    /// FontPath on the first request.
    /// </summary>
    public class TelriVexUICommonFontPath : IMarkupExtension
    {
        public const string NESTED_PATH = @"www/fonts";

        private static string PathInstance;

        public static string GetFontPath()
        {
            // Lazy cache: the first call resolves and stores the reference, and later calls return
            // the stored string.
            if (null == PathInstance)
            {
                PathInstance = FontPath.GetFontPath("GarmeRiaUICommon.ttf", "GarmeRiaUICommon");
            }
            return PathInstance;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return GetFontPath();
        }
    }

    /// <summary>
    /// Markup extension for the CATI icon font; its literals match Font.FILE_NAME and
    /// Font.FONT_NAME.
    /// </summary>
    public class CATIFontPath : IMarkupExtension
    {
        private static string PathInstance;

        public static string GetFontPath()
        {
            if (null == PathInstance)
            {
                PathInstance = FontPath.GetFontPath("CATI.ttf", "cati");
            }
            return PathInstance;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return GetFontPath();
        }
    }

    static class SourceSansProFontBase
    {
        /// <summary>
        /// Composes SourceSansPro-{suffix}.otf under one family name; for example, Bold gives
        /// SourceSansPro-Bold.otf with the family Source Sans Pro.
        /// </summary>
        public static string GetFontPath(string fontAttributeTitle)
        {
            return FontPath.GetFontPath($"SourceSansPro-{fontAttributeTitle}.otf", "Source Sans Pro");
        }
    }

    /// <summary>
    /// Regular weight. The italic, bold and bold italic classes below repeat this pattern with the
    /// It, Bold and BoldIt suffixes.
    /// </summary>
    public class SourceSansProFontPath : IMarkupExtension
    {
        private static string Font;

        public static string GetFontPath()
        {
            if (null == Font)
            {
                Font = SourceSansProFontBase.GetFontPath("Regular");
            }
            return Font;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return GetFontPath();
        }
    }

    public class SourceSansProItalicFontPath : IMarkupExtension
    {
        private static string FontItalic;

        public static string GetFontPath()
        {
            if (null == FontItalic)
            {
                FontItalic = SourceSansProFontBase.GetFontPath("It");
            }
            return FontItalic;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return GetFontPath();
        }
    }

    public class SourceSansProBoldFontPath : IMarkupExtension
    {
        private static string FontBold;

        public static string GetFontPath()
        {
            if (null == FontBold)
            {
                FontBold = SourceSansProFontBase.GetFontPath("Bold");
            }
            return FontBold;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return GetFontPath();
        }
    }

    public class SourceSansProBoldItalicFontPath : IMarkupExtension
    {
        private static string FontBoldItalic;

        public static string GetFontPath()
        {
            if (null == FontBoldItalic)
            {
                FontBoldItalic = SourceSansProFontBase.GetFontPath("BoldIt");
            }
            return FontBoldItalic;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return GetFontPath();
        }
    }
}
