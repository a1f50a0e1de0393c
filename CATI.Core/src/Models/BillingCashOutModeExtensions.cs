/*
 * Maps each BillingCashOutMode to a translated label, passing a translation key and an English
 * fallback to Translate.GetTranslation. A mode outside the listed cases is logged as an error and
 * falls back to the enum's name rather than null, so callers always get a string.
 */
using GarmeRia.Core;
using GarmeRia.Package.Translator;

namespace CATI.Core.Models
{
    public static class BillingCashOutModeExtensions
    {
        public static string GetTranslation(this BillingCashOutMode mode)
        {
            switch(mode)
            {
                case BillingCashOutMode.BankTransfer:
                    return Translate.GetTranslation("earnings.mode_bank_transfer", "Bank Transfer");
                case BillingCashOutMode.Airtime:
                    return Translate.GetTranslation("earnings.mode_airtime", "Air Time");
                case BillingCashOutMode.MobileMoney:
                    return Translate.GetTranslation("earnings.mode_mobile_money", "Mobile Money");
                case BillingCashOutMode.PayPal:
                    return Translate.GetTranslation("earnings.mode_paypal", "PayPal");
                default:
                    Log.Error("Unexpected BillingCashOutMode of " + mode);
                    return mode.ToString();
            }
        }
    }
}
