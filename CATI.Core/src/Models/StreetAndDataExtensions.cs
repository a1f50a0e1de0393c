/*
 * Turns a location street-data response into a StreetDataConcentrated summary. A failed response
 * gives null; otherwise the result always has non-null country, city and error lists. A missing
 * summary, position or result set is logged and added to ErrorMessages without stopping, so
 * callers get whatever parts were present. Results are scanned in order to collect distinct
 * countries and cities, and the first non-empty value of each becomes the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarmeRia.Core;
using GarmeRia.Network.Common.Models;
using CATI.Core.Network;

namespace CATI.Core.Models
{
    public static class StreetAndDataExtensions
    {
        public static StreetDataConcentrated CreateStreetDataConcentrated(this ResponseLocationStreetData response)
        {
            StreetDataConcentrated res = null;
            // Callers must check for null here before reading any list.
            if(!response.IsSuccess())
            {
                Log.Error("ResponseLocationStreetData is not successfail, returning a null for StreetDataConcentrated");
                res = null;
            }
            else
            {
                // The lists are created up front so the steps below can add to them without null
                // checks.
                res = new StreetDataConcentrated()
                {
                    Countries = new List<CountryAndCode>(),
                    Cities = new List<string>(),
                    ErrorMessages = new List<string>()
                };

                // Latitude and Longitude are filled only when both summary and geoBias exist;
                // otherwise they stay null.
                if (response.summary == null)
                {
                    string msg = "No Summary Data from RequestLocationStreetData";
                    Log.Error(msg);
                    res.ErrorMessages.Add(msg);
                }
                else if(response.summary.geoBias == null)
                {
                    string msg = "No geoBasis included in the response, leaving locations null";
                    Log.Error(msg);
                    res.ErrorMessages.Add(msg);
                }
                else
                {
                    res.Latitude = response.summary.geoBias.lat;
                    res.Longitude = response.summary.geoBias.lon;

                }

                // Null and empty results get different log messages, but both leave the country
                // and city lists empty.
                if (response.results == null)
                {
                    string msg = "Null results returned for the lat/long";
                    Log.Error(msg);
                    res.ErrorMessages.Add(msg);
                }
                else if (response.results.Count <= 0)
                {
                    string msg = "Empty results returned for the lat/long";
                    Log.Error(msg);
                    res.ErrorMessages.Add(msg);
                }
                else
                {
                    foreach (MsResult result in response.results)
                    {
                        // A result with no address is skipped entirely, adding neither country nor
                        // city.
                        if(result.address == null)
                        {
                            continue;
                        }

                        // country
                        string country = result.address.country;
                        if (!string.IsNullOrEmpty(country))
                        {
                            // Duplicates are found by exact, case-sensitive country name, and the
                            // codes come from the first result naming that country; two results
                            // for the same country keep the first one's codes.
                            if (res.Countries.Where(entry => country.Equals(entry.Country)).Count() == 0)
                            {
                                res.Countries.Add(new CountryAndCode()
                                {
                                    Country = country,
                                    CountryCode = result.address.countyCode,
                                    CodeIso3 = result.address.countryCodeISO3
                                });
                            }
                            // Set once, from the first result with a country, even if later
                            // results name other countries.
                            if (string.IsNullOrEmpty(res.DefaultCountry))
                            {
                                res.DefaultCountry = country;
                            }

                        }
                        // city
                        string city = result.address.municipality;
                        if (!string.IsNullOrEmpty(city))
                        {
                            // Same case-sensitive de-duplication for municipality names;
                            // DefaultCity is the first one found.
                            if (res.Cities.Where(entry => city.Equals(entry)).Count() == 0)
                            {
                                res.Cities.Add(result.address.municipality);
                            }
                            if (string.IsNullOrEmpty(res.DefaultCity))
                            {
                                res.DefaultCity = city;
                            }
                        }
                    }
                }
            }

            return res;
        }
    }
}
