/*
 * Maps each BillingPaymentType to a display label. Only the cost-per-complete and bank-transfer
 * cases go through Translate.GetTranslation; the daily rate, bonus rate and manual upload labels
 * are fixed English strings. A type outside the listed cases is logged as an error and yields
 * null, so callers must handle a null label.
 */
using GarmeRia.Core;
using GarmeRia.Package.Translator;

namespace CATI.Core.Models
{
    public static class BillingPaymentTypeExtensions
    {
        public static string GetTranslation(this BillingPaymentType type)
        {
            switch(type)
            {
                case BillingPaymentType.CostPerComplete:
                    return Translate.GetTranslation("earnings.cost_per_complete", "Cost per Complete");
                case BillingPaymentType.DailyRate:
                    return "Daily Rate";
                case BillingPaymentType.BonusRate:
                    return "Bonus Rate";
                case BillingPaymentType.BankTransfer:
                    return Translate.GetTranslation("earnings.mode_bank_transfer", "Bank Transfer");
                case BillingPaymentType.ManualUpload:
                    return "Manual Upload";
                default:
                    Log.Error($"Unknown {nameof(BillingPaymentType)}: {type}");
                    return null;
            }
        }
    }
}
