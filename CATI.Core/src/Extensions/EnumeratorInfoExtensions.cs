/*
 * Reads an enumerator's role list and per-currency display precision to answer role checks and to
 * format money amounts. The role checks match fixed role strings exactly and return false for a
 * null info or a null role list. DoesFeedbackCalls is true for supervisors or managers. Cash
 * formatting looks up the number of decimals per currency and passes the actual formatting to
 * StringExtensions.GetFormattedCash.
 */
using CATI.Core.Extensions;
using System.Linq;
using System;
using GarmeRia.Package.AuthenticationEmail.Models;

namespace CATI.Core.Extensions
{
    public static class EnumeratorInfoExtensions
    {
        public static bool IsOperator(this EnumeratorInfo info)
        {
            return info?.Roles !=null && info.Roles.Contains("Interviewer");
        }

        public static bool IsSupervisor(this EnumeratorInfo info)
        {
            return info?.Roles != null && info.Roles.Contains("Interview Supervisor");
        }

        public static bool IsManager(this EnumeratorInfo info)
        {
            return info?.Roles != null && info.Roles.Contains("Interview Manager");
        }

        public static bool DoesFeedbackCalls(this EnumeratorInfo info)
        {
            return IsSupervisor(info) || IsManager(info);
        }

         public static int GetPrecisionPoints(this EnumeratorInfo info)
        {
            // Reads info.Currency directly, so unlike the overload below this one needs a non-null
            // info.
            return GetPrecisionPoints(info, info.Currency);
        }

         public static int GetPrecisionPoints(this EnumeratorInfo info, string currency)
        {
            int points = 0;
            // A currency missing from the map, or a null info or map, gives 0 decimals.
            if (info?.DisplayPrecisionPoints?.ContainsKey(currency) ?? false)
            {
                points = info.DisplayPrecisionPoints[currency];
            }
            return points;
        }

        public static string GetFormattedCash(this EnumeratorInfo info, double amount, bool currencyFirst = false)
        {
            return GetFormattedCash(info, amount, info.Currency, currencyFirst);
        }

        public static string GetFormattedCash(this EnumeratorInfo info, double amount, string curency, bool currencyFirst = false)
        {
            // Without a precision map the amount is formatted with 0 decimals. For example, 1234.6
            // and "USD" give "1,235 USD" in a culture with comma grouping.
            if (info?.DisplayPrecisionPoints == null)
            {
                return StringExtensions.GetFormattedCash(0, amount, curency, currencyFirst);
            }
            return StringExtensions.GetFormattedCash(info.DisplayPrecisionPoints, amount, curency, currencyFirst);
        }
    }
}
