/*
 * Maps each StoreEnum value to a translated display string with an English fallback. Unknown has
 * its own translated label. Only values outside the listed cases reach the default branch, which
 * logs an error and returns the enum's name instead of null.
 */
using GarmeRia.Core;
using GarmeRia.Package.Translator;

namespace CATI.Core.Models
{
    public static class StoreEnumHelper
    {

        public static string GetDisplayString(this StoreEnum sEnum)
        {
            switch (sEnum)
            {
                case StoreEnum.Weblink:
                    return Translate.GetTranslation("settings.store_weblink", "Weblink");
                case StoreEnum.PlayStore:
                    return Translate.GetTranslation("settings.store_google", "Google Play Store");
                case StoreEnum.GalaxyStore:
                    return Translate.GetTranslation("settings.store_samsung", "Samsung Galaxy Store");
                case StoreEnum.AmazonStore:
                    return Translate.GetTranslation("settings.store_amazon", "Amazon Appstore");
                case StoreEnum.Unknown:
                    return Translate.GetTranslation("settings.store_unknown", "Unknown");
                default:
                    Log.Error("Unexpected Application Store " + sEnum);
                    return sEnum.ToString();
            }
        }
    }
}
