using System.Collections.Generic;

namespace CATI.Core.Extensions
{
    /// <summary>
    /// Helpers for dictionaries keyed by name.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The first of "name", "name1", "name2" … that the dictionary does not hold yet.
        /// </summary>
        public static string GetNextAvailableKey<TValue>(this IDictionary<string, TValue> dictionary, string name)
        {
            var key = name;
            for (var i = 1; dictionary.ContainsKey(key); i++)
            {
                key = name + i;
            }
            return key;
        }
    }
}
