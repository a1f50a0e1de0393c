using System;
using System.Collections.Generic;

namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// A call-back, appointment or revisit arranged during an interview.
    /// </summary>
    public class ReContact
    {
        /// <summary>The re-contact id.</summary>
        public string Id { get; set; }

        /// <summary>The kind of re-contact.</summary>
        public EReContactType ReContactType { get; set; }

        /// <summary>The interviewer.</summary>
        public string EnumeratorId { get; set; }

        /// <summary>The interview it belongs to.</summary>
        public string UserPollStateId { get; set; }

        /// <summary>The interview it was made from.</summary>
        public string ParentUserPollStateId { get; set; }

        /// <summary>The poll's sample and dialer type.</summary>
        public string DialerSampleType { get; set; }

        /// <summary>The number or code dialled.</summary>
        public string DialerValue { get; set; }

        /// <summary>The number in international form.</summary>
        public string DialerInternationalValue { get; set; }

        /// <summary>The country code of the number.</summary>
        public string CountryCode { get; set; }

        /// <summary>When the respondent was approached.</summary>
        public DateTime? ApproachedDateTimeUTC { get; set; }

        /// <summary>When to contact again.</summary>
        public DateTime? ReContactDateTimeUtc { get; set; }

        /// <summary>When the re-contact lapses.</summary>
        public DateTime? ExpiresDateTimeUtc { get; set; }

        /// <summary>The poll id.</summary>
        public long PollId { get; set; }

        /// <summary>The poll version.</summary>
        public long PollVersion { get; set; }

        /// <summary>True when the call was recorded.</summary>
        public bool IsRecording { get; set; }

        /// <summary>The interviewer's notes.</summary>
        public string Notes { get; set; }

        /// <summary>When it was made.</summary>
        public DateTime CreatedDateUTC { get; set; }

        /// <summary>Free data.</summary>
        public Dictionary<string, object> Metadata { get; set; }

        /// <summary>Latitude of the address.</summary>
        public string Lat { get; set; }

        /// <summary>Longitude of the address.</summary>
        public string Lng { get; set; }

        /// <summary>The address to revisit.</summary>
        public string Address { get; set; }

        /// <summary>1 for the first re-contact of an interview, then 2, 3 …</summary>
        public int Sequence { get; set; }

        /// <summary>The resumptions.</summary>
        public List<ReContactActivity> Activities { get; set; }

        /// <summary>
        /// A copy with its own activity list and metadata, so adding to one leaves the other.
        /// </summary>
        public ReContact Clone()
        {
            var copy = (ReContact)MemberwiseClone();
            copy.Activities = Activities == null ? null : new List<ReContactActivity>(Activities);
            copy.Metadata = Metadata == null ? null : new Dictionary<string, object>(Metadata);
            return copy;
        }
    }
}
