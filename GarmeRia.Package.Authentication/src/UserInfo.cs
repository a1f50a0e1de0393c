/*
 * Holds the user profile that the api/users request returns, including a string-keyed demographics
 * map. GetDemographicByKey reads one entry, and MergeDemographics writes entries from an update
 * map into this one, creating the map if it is absent.
 */
using System.Collections.Generic;
using GarmeRia.Network.Common.Models;
using Newtonsoft.Json;

namespace GarmeRia.Package.Authentication
{
    public class UserInfo : Response
    {
        public int CarrierId { get; set; }
        public string Country { get; set; }
        public int LocationId { get; set; }
        public string MobileNumber { get; set; }
        public string UserId { get; set; }
        
        public long AlternateUserId { get; set; }

        public string Currency { get; set; }
        
        public string Carrier { get; set; }
        
        public string RegionCode { get; set; }
        
        public double USDConversionRate { get; set; }
        
        public int PrecisionPoints { get; set; }

        public Dictionary<string, string> Demographics { get; set; }

        /// <summary>
        /// Returns an empty string rather than null when the map is missing or lacks the key; a
        /// stored null value comes back as null.
        /// </summary>
        public string GetDemographicByKey(string key)
        {
            if (Demographics != null && Demographics.ContainsKey(key))
            {
                return Demographics[key];
            }

            return string.Empty;
        }

        public void MergeDemographics(IDictionary<string, string> updateDemographics)
        {
            if (updateDemographics == null)
            {
                throw new System.NullReferenceException($"{nameof(updateDemographics)} cannot be null for this method");
            }
            
            // Created on first merge, so a profile parsed without demographics can still take
            // updates.
            if (Demographics == null)
            {
                Demographics = new Dictionary<string, string>();
            }

            // Later values win: existing {age:30, city:A} merged with {age:31} gives {age:31,
            // city:A}, and keys absent from the update are kept.
            foreach (var key in updateDemographics.Keys)
            {
                // Removing before Add avoids the exception Add throws on a duplicate key, giving
                // overwrite semantics.
                if (Demographics.ContainsKey(key))
                {
                    Demographics.Remove(key);
                }
                
                Demographics.Add(key, updateDemographics[key]);
            }
        }
    }
}
