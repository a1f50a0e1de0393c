using System;
using System.Collections.Generic;
using System.Linq;
using GarmeRia.Core.Models;
using GarmeRia.UI.Common.Models;

namespace CATI.Core.Extensions
{
    /// <summary>
    /// Country code lists for the phone pickers.
    /// </summary>
    public static class CountryCodeInfoExtensions
    {
        /// <summary>
        /// Sorts the countries by name into picker items ("Name (+code)") and returns them with
        /// the index of the country whose short name is <paramref name="selectedShortName"/>
        /// (-1 when none is).
        /// </summary>
        public static Tuple<IList<ListDisplayTemplate<CountryCodeInfo>>, int> SortAndGetSelectedIndex(
            this IEnumerable<CountryCodeInfo> countryCodes, string selectedShortName)
        {
            IList<ListDisplayTemplate<CountryCodeInfo>> items = countryCodes
                .Where(country => country != null)
                .OrderBy(country => country.Name ?? "zzz")
                .Select(country => new ListDisplayTemplate<CountryCodeInfo>(country,
                    $"{country.Name} (+{country.CountryCode?.TrimStart('+')})"))
                .ToList();
            var selected = -1;
            for (var i = 0; i < items.Count; i++)
            {
                if (string.Equals(items[i].Item.ShortName, selectedShortName, StringComparison.OrdinalIgnoreCase))
                {
                    selected = i;
                    break;
                }
            }

            return Tuple.Create(items, selected);
        }
    }
}
