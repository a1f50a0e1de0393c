/*
 * Maps each BillingState to a display label through Translate.GetTranslation with an English
 * fallback. Credit and Complete share the same completed key and label. The rejected, pending and
 * failed labels are upper-cased with the invariant culture, while the others keep the
 * translation's casing. A state outside the listed cases is logged as an error and returns null.
 */
using System;
using GarmeRia.Core;
using GarmeRia.Package.Translator;

namespace CATI.Core.Models
{
    public static class BillingStateExtensions
    {
        public static string GetTranslation(this BillingState state)
        {
            switch(state)
            {
                case BillingState.Credit:
                    return Translate.GetTranslation("survey.state_completed", "Completed");
                case BillingState.RejectedCredit:
                    return Translate.GetTranslation("survey.state_rejected", "Rejected").ToUpperInvariant();
                case BillingState.Complete:
                    return Translate.GetTranslation("survey.state_completed", "Completed");
                case BillingState.Pending:
                    return Translate.GetTranslation("common.pending", "Pending").ToUpperInvariant();
                case BillingState.Failed:
                    return Translate.GetTranslation("common.failed", "Failed").ToUpperInvariant();
                case BillingState.Held:
                    return Translate.GetTranslation("common.held", "Held");
                default:
                    Log.Error($"Unknown {nameof(BillingState)}: {state}");
                    return null;
            }
        }
    }
}
