/*
 * String helpers: building a phone number from a country code, stripping HTML, converting case,
 * validating email, masking text, and splitting URLs and paths. Exception and TimeSpan formatting
 * are here too. Two shared regexes handle tag removal and the word splitting for case conversion.
 * The email regex is built once, lazily behind a lock, and reused.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System;
using GarmeRia.Core.Models;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.IO;

namespace GarmeRia.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Lazy match from '&lt;' to the nearest '&gt;', so "&lt;b&gt;x&lt;/b&gt;" loses both tags
        /// and keeps "x". Without the single-line option, a tag that spans a newline is not
        /// matched.
        /// </summary>
        private static readonly Regex tagIdentifier = new Regex("<.*?>");
        /// <summary>
        /// Matches runs of non-word characters or underscores. These runs are the word separators
        /// for ToCamelCase and ToTitleCase.
        /// </summary>
        private static readonly Regex camelCaseRegex = new Regex("[\\W_]+");
        public static string BuildPhoneNumber(this string localNumber, CountryCodeInfo countryCodeInfo)
        {
            // A null localNumber throws here. A null countryCodeInfo appends nothing before the
            // number.
            localNumber = localNumber.Trim();
            var countryCode = countryCodeInfo?.CountryCode;

            if (localNumber.StartsWith("+"))
            {
                // Trim('+') strips plus signs from both ends and ignores the country code, so "
                // +4412 " becomes "4412".
                return localNumber.Trim('+');
            }

            var fullNumber = new StringBuilder();
            fullNumber.Append(countryCode);

            // For these two codes the leading zeros are kept, so "225" and "0701" give "2250701".
            // Other codes drop them, so "44" and "0791" give "44791".
            if ("225".Equals(countryCode) || "242".Equals(countryCode)) // exceptions
            {
                fullNumber.Append(localNumber);               
            }
            else
            {
                var numberWithNoLeadingZero = localNumber.TrimStart('0');
                fullNumber.Append(numberWithNoLeadingZero);
            }

            return fullNumber.ToString();
        }

        /// <summary>
        /// Uses reflection to get a string of all the properties in an exception
        /// </summary>
        public static string GetDetails(this Exception ex)
        {
            PropertyInfo[] properties = ex.GetType().GetProperties();
            List<string> result = new List<string>();

            foreach (PropertyInfo property in properties)
            {
                try
                {
                    // Getters that throw are skipped by the empty catch. The result lists only
                    // readable properties, one "Name = value" per line.
                    object value = property.GetValue(ex, null);
                    result.Add(string.Format("{0} = {1}", property.Name, value != null ? value.ToString() : string.Empty));
                }
                catch
                {
                    // do nothing
                }
            }

            return string.Join("\n", result.ToArray());
        }

        public static string RemoveHtmlCoding(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            // unescape string and remove html tags completely
            var unescapedString = HttpUtility.HtmlDecode(str);

            // The text is decoded before the tags are stripped, so encoded tags such as
            // "&lt;b&gt;" are removed as well.
            return tagIdentifier.Replace(unescapedString, string.Empty).Trim();
        }
        
        public static string ToHumanReadableString(this TimeSpan t)
        {            
            // http://stackoverflow.com/questions/4735193/c-sharp-timespan-in-a-readable-format
            if (t.TotalSeconds <= 1d)
            {
                // At one second or less, hundredths are shown, so 500 ms gives "0.50 seconds".
                return $@"{t:s\.ff} seconds";
            }

            // Each later branch shows only its largest unit. 45 s gives "45 seconds", 90 s gives
            // "1 minutes", 2.5 h gives "02:30 hours" and 3 days gives "3 days".
            if (t.TotalMinutes < 1d)
            {
                return $@"{t:%s} seconds";
            }

            if (t.TotalHours < 1d)
            {
                return $@"{t:%m} minutes";
            }

            if (t.TotalDays < 1d)
            {
                return $@"{t:hh\:mm} hours";
            }

            return $@"{t:%d} days";
        }

        public static Tuple<string, string> SplitPathAndFile(this string fullPath)
        {
            string filename = Path.GetFileName(fullPath);
            // The directory part keeps its trailing separator, so "a/b/c.txt" gives ("a/b/",
            // "c.txt"). A path that ends in a separator gives an empty file name.
            return new Tuple<string, string>(fullPath.Substring(0, fullPath.Length - filename.Length), filename);
        }

        public static string GetUrlFileName(this string url)
        {
            string fn = url;

            fn = url.Split('/').LastOrDefault() ?? fn;
            fn = fn?.Split('?')?.FirstOrDefault() ?? fn;

            return fn;
        }

        public static string ToCamelCase(this string text, bool initialLowerCase = true)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            // Separators first become single spaces, ToTitleCase capitalises each word, and
            // removing the spaces joins them. "hello_world-x" becomes "Hello World X", then
            // "HelloWorldX", then "helloWorldX".
            text = camelCaseRegex.Replace(text, " ");
            string sss = ToTitleCase(text).Replace(" ", "");

            if (initialLowerCase && sss.Length > 0)
            {                
                return $"{char.ToLower(sss[0])}{sss.Substring(1)}";
            }
            return sss;
        }

        public static string ToTitleCase(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            // Leading or trailing separators leave empty entries, which are kept and joined, so "
            // a" gives " A". The rest of each word is left as it is, so "hELLO" gives "HELLO".
            string[] words = camelCaseRegex.Split(text);
            for (int i = 0; i < words.Length; i++)
            {
                if (words[i].Length == 0)
                    continue;

                char firstChar = char.ToUpper(words[i][0]);
                string rest = "";
                if (words[i].Length > 1)
                {
                    rest = words[i].Substring(1);
                }
                words[i] = firstChar + rest;
            }
            return string.Join(" ", words);
        }

        /// <summary>
        /// Email validation code
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static bool IsEmail(this string email)
        {
            if (string.IsNullOrEmpty(email)) return false;
            // Double-checked initialisation. The outer check skips the lock once the regex exists,
            // and the inner one stops two threads from both building it.
            if (_validEmailRegex == null)
            {
                lock (_validEmailRegexLock)
                {
                    if (_validEmailRegex == null)
                    {
                        _validEmailRegex = CreateValidEmailRegex();
                    }
                }
            }
            return _validEmailRegex.IsMatch(email);
        }

        static Regex _validEmailRegex = null;
        static readonly object _validEmailRegexLock = new object();
        private static Regex CreateValidEmailRegex()
        {
            // The local part is either quoted, or unquoted with no leading, trailing or doubled
            // dot. The domain starts and ends with a letter or digit and ends in a dot plus an
            // alphabetic part of at least two characters. Matching ignores case.
            string validEmailPattern = @"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|"
            + @"([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)"
            + @"@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$";
            return new Regex(validEmailPattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Replaces every character but the last <paramref name="visible"/> ones with
        /// <paramref name="mask"/>, e.g. "12345678" with 3 and 'x' gives "xxxxx678".
        /// </summary>
        public static string HideAllButLast(this string text, int visible, char mask)
        {
            // visible must not be negative. If it exceeds the length, nothing is hidden and the
            // text comes back unchanged.
            var hidden = Math.Max(0, text.Length - visible);
            return new string(mask, hidden) + text.Substring(hidden);
        }
    }
}
