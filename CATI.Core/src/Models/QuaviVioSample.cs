/*
 * Sample batch for a poll; each new instance gets a fresh GUID string plus an empty data list and
 * empty metadata.
 */
using System;
using System.Collections.Generic;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Network;

namespace CATI.Core.Models
{
    public class QuaviVioSample
    {
        public string Guid { get; set; } = System.Guid.NewGuid().ToString();
        public long PollId { get; set; }
        public List<QuaviVioSampleItem> SampleData { get; set; } = new List<QuaviVioSampleItem>();
        public QuaviVioSampleMetadata Metadata { get; set; } = new QuaviVioSampleMetadata();
        /// <summary>
        /// Expired once SampleExpiry is set and not later than the current UTC time; a null
        /// Metadata or expiry means never expired.
        /// </summary>
        public bool IsExpired => Metadata?.SampleExpiry != null && Metadata.SampleExpiry <= DateTime.UtcNow;
    }
}
