/*
 * Holds a single billing switch, MPESA_HACK, fixed to true as a constant.
 */
namespace CATI.Core.UI.Pages.Billing
{
    public static class BillingConfig
    {
        public const bool MPESA_HACK = true;
    }
}
