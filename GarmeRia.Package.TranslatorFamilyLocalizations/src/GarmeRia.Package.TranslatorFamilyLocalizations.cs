/*
 * Registers TranslationDatabase with the given inversion-of-control container so other code can
 * resolve it.
 */
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Package.TranslatorFamilyLocalizations.Storage;
namespace GarmeRia.Package.TranslatorFamilyLocalizations;

public static class GarmeRiaPackageTranslatorFamilyLocalizations
{
    public static void RegisterPackageLibraries(IInversionOfControl ioc)
    {
        ioc.RegisterType<TranslationDatabase>(true);
    }
}
