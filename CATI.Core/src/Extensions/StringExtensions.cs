/*
 * Small string helpers: a password check, temporary user ids, shortening of poll state ids for
 * display, and money formatting with per-currency decimals. The password regex is created on first
 * use and cached in a static field behind a lock. The dictionary overload of GetFormattedCash
 * picks the number of decimals and passes it to the int overload, which builds a composite format
 * string.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GarmeRia.Core;

namespace CATI.Core.Extensions
{
    public static class StringExtensions
    {
        private static Regex _validPasswordRegex = null;
        private static readonly object _validPasswordRegexLock = new object();
        /// <summary>
        /// Matches any character outside a-z and 0-9, ignoring case.
        /// </summary>
        private static Regex CreateValidPasswordRegex()
        {
            return new Regex("[^a-z0-9]", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Determines if the given string meets minimum password requirements
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool IsPasswordValid(this string password)
        {
            if (password == null)
            {
                return false;
            }

            if (password.Length < 8)
            {
                return false;
            }

            //Minimum length validated
            if (_validPasswordRegex == null)
            {
                // Double-checked locking, so concurrent first callers end up sharing one Regex
                // instance.
                lock (_validPasswordRegexLock)
                {
                    if (_validPasswordRegex == null)
                    {
                        _validPasswordRegex = CreateValidPasswordRegex();
                    }
                }
            }


            // Besides needing at least 8 characters, a password passes only if it contains at
            // least one character that is not a letter or digit. For example, "abcdefgh" fails and
            // "abcdefg!" passes.
            return _validPasswordRegex.IsMatch(password);
        }

        public static string GenerateTempUserId(string phoneNumnber = null)
        {
            // A given phone number is used as it is, so the same number always yields the same id.
            // Without one, a new GUID makes the id unique.
            var unique = string.IsNullOrEmpty(phoneNumnber) ? Guid.NewGuid().ToString() : phoneNumnber;

            return "temp-user-" + unique;
        }

        public static string ShortenedUserPollStateId(this string userPollStateId)
        {
            string displayId = userPollStateId;
            string v1 = "ups-enumerator-v1";
            string v2 = "ups-enumerator-v2";
            string v3 = "ups-enumerator-v3";

            if (!string.IsNullOrEmpty(userPollStateId) && userPollStateId.StartsWith("ups-enumerator-v"))
            {
                // Strips the version prefix and keeps the upper-cased text up to the next hyphen,
                // so "ups-enumerator-v2abc-123" becomes "ABC". Other version numbers yield "UPS",
                // and a hyphen right after the prefix yields an empty string.
                displayId = userPollStateId.Replace(v1, "").Replace(v2, "").Replace(v3, "").Split('-')[0].ToUpper();
            }

            return displayId;
        }

        public static string GetFormattedCash(IDictionary<string, int> currencyPrecisionPoints, double amount, string currency, bool currencyFirst = false)
        {
            if (currencyPrecisionPoints == null)
            {
                Log.Error($"{nameof(currencyPrecisionPoints)} can not be null");
                // A null map logs an error and returns null rather than throwing.
                return null;
            }
            int precisionPoints = 0;
            if (!string.IsNullOrEmpty(currency) && currencyPrecisionPoints.ContainsKey(currency))
            {
                precisionPoints = currencyPrecisionPoints[currency];
            }

            return GetFormattedCash(precisionPoints, amount, currency, currencyFirst);
        }

        public static string GetFormattedCash(int precisionPoints, double amount, string currency, bool currencyFirst = false)
        {
            // For example, 1234.5 with 2 decimals and "USD" gives "1,234.50 USD", or "USD
            // 1,234.50" with currencyFirst, in a culture with comma grouping and point decimals.
            return string.Format(currencyFirst ? "{1} {0:N"+precisionPoints+"}" :  "{0:N" + precisionPoints+"} {1}", amount, currency);
        }
    }
}
