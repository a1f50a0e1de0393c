/*
 * Summary of a street-data lookup: an optional position, a default country and city, distinct
 * country and city lists, and the errors met while building it. CountryAndCode pairs a country
 * name with its two codes.
 */
using System.Collections.Generic;
using CATI.Core.Network;
using GarmeRia.Core;
using GarmeRia.Device.Models;
using GarmeRia.Network.Common.Models;

namespace CATI.Core.Models
{
    public class StreetDataConcentrated
    {
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }

        public string DefaultCountry { get; set; }
        public string DefaultCity { get; set; }

        public IList<CountryAndCode> Countries { get; set; }
        public IList<string> Cities { get; set; }

        public IList<string> ErrorMessages { get; set; }

    }

    public class CountryAndCode
    {
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string CodeIso3 { get; set; }
    }
}
