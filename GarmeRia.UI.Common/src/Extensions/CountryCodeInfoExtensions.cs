using System;
using System.Collections.Generic;
using System.Linq;
using GarmeRia.Core.Models;
using GarmeRia.UI.Common.Models;

namespace GarmeRia.UI.Common.Extensions
{
    /// <summary>
    /// Turns country codes into the list a phone entry's country picker shows.
    /// </summary>
    public static class CountryCodeInfoExtensions
    {
        /// <summary>
        /// The codes sorted by country name, each shown as "Name (code)", and the index of the
        /// one whose short name is <paramref name="shortName"/> (any case), or -1 when none is.
        /// </summary>
        public static (IList<ListDisplayTemplate<CountryCodeInfo>>, int) SortAndGetSelectedIndex(this IList<CountryCodeInfo> codes, string shortName)
        {
            var sorted = codes.OrderBy(c => c.Name)
                              .Select(c => new ListDisplayTemplate<CountryCodeInfo>(c, $"{c.Name} ({c.CountryCode})"))
                              .ToList();
            var selected = sorted.FindIndex(c => string.Equals(c.Item.ShortName, shortName, StringComparison.OrdinalIgnoreCase));
            return (sorted, selected);
        }
    }
}
