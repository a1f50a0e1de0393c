/*
 * Models a survey poll and works out from its settings how its sample is dialed. Poll stores
 * seventeen settable properties. It also derives a DialerSampleType flag value from UseUniqueCode,
 * AllowManualInput and DialerType each time that property is read. DialerSampleTypeExtensions test
 * that flag value and turn it into sample and dialer names. The copy constructor and the internal
 * CopyFrom extension copy the same seventeen properties: the first into a new Poll, the second
 * onto an existing one.
 */
using System;

namespace GarmeRia.Package.Survey.Models
{
    public class Poll
    {
        /// <summary>
        /// The two task-type codes, each valued as its own name.
        /// </summary>
        public const string CAPI = "CAPI";
        public const string CATI = "CATI";

        // backwards compat, do not use
        public const string TELEPHONE_INTERVIEW = CATI;
        public const string IN_PERSON_INTERVIEW = CAPI;

        /// <summary>
        /// A new poll is stamped as verified now, in UTC. The copy constructor and CopyFrom carry
        /// the source's time instead.
        /// </summary>
        public Poll()
        {
            LastVerifiedTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Copies every stored property, the same set as CopyFrom. A property added to the class
        /// survives copying only if it is added to both places.
        /// </summary>
        public Poll(Poll poll)
        {
            PollId = poll.PollId;
            PollVersion = poll.PollVersion;
            QuestionsVersion = poll.QuestionsVersion;
            Title = poll.Title;
            TaskType = poll.TaskType;
            ExpireDate = poll.ExpireDate;
            AccountId = poll.AccountId;
            TargetCount = poll.TargetCount;
            TotalCompletes = poll.TotalCompletes;
            CountryCode = poll.CountryCode;
            MinimumLOI = poll.MinimumLOI;
            DialerType = poll.DialerType;
            AllowManualInput = poll.AllowManualInput;
            UseUniqueCode = poll.UseUniqueCode;
            IsSampleAvailable = poll.IsSampleAvailable;
            IsSampleDepleted = poll.IsSampleDepleted;
            LastVerifiedTime = poll.LastVerifiedTime;
        }

        public virtual long PollId { get; set; }
        public virtual int PollVersion { get; set; }
        public virtual long QuestionsVersion { get; set; }
        public virtual string Title { get; set; }
        public virtual string TaskType { get; set; }
        public virtual DateTime? ExpireDate { get; set; }
        public virtual int AccountId { get; set; }
        public virtual int TargetCount { get; set; }
        public virtual int TotalCompletes { get; set; }
        public virtual string CountryCode { get; set; }
        public virtual string MinimumLOI { get; set; }
        public virtual string DialerType { get; set; }
        public virtual bool AllowManualInput { get; set; }
        public virtual bool UseUniqueCode { get; set; }
        public virtual bool IsSampleAvailable { get; set; }
        public virtual bool? IsSampleDepleted { get; set; }
        public virtual DateTime LastVerifiedTime { get; set; }

        /// <summary>
        /// Computed on every read and never stored, so it always matches the three properties it
        /// reads. Exactly one sample flag is chosen: UseUniqueCode wins, then AllowManualInput,
        /// otherwise QuavivioSample. One dialer flag comes from an exact, case-sensitive match on
        /// DialerType, and any other value, null included, gives PhoneDialer. Example:
        /// UseUniqueCode and AllowManualInput both true with DialerType "Other Dialer" gives
        /// UniqueCodeInput | OtherDialer.
        /// </summary>
        public virtual DialerSampleType DialerSampleType
        {
            get
            {
                var type = DialerSampleType.Unknown;
                if (UseUniqueCode)
                {
                    type |= DialerSampleType.UniqueCodeInput;
                }
                else if (AllowManualInput)
                {
                    type |= DialerSampleType.ManualInput;
                }
                else
                {
                    type |= DialerSampleType.QuavivioSample;
                }

                if (DialerType == "External Dialer")
                {
                    type |= DialerSampleType.ExternalDialer;
                }
                else if (DialerType == "Other Dialer")
                {
                    type |= DialerSampleType.OtherDialer;
                }
                else
                {
                    type |= DialerSampleType.PhoneDialer;
                }

                return type;
            }
        }

        /// <summary>
        /// Joins PollId and PollVersion with a dash: poll 42 at version 3 gives "42-3".
        /// </summary>
        public string ToIdVersionString()
        {
            return $"{PollId}-{PollVersion}";
        }
    }

    public static class DialerSampleTypeExtensions
    {
        /// <summary>
        /// True when the value shares any bit with the three sample flags, whatever other flags are
        /// set.
        /// </summary>
        public static bool ContactByPhone(this DialerSampleType dialerSampleType)
        {
            var type = DialerSampleType.QuavivioSample | DialerSampleType.ManualInput | DialerSampleType.UniqueCodeInput;

            return (dialerSampleType & type) > 0;
        }

        public static bool ContactByAddress(this DialerSampleType dialerSampleType)
        {
            // True only when every bit of Capi is present.
            return (dialerSampleType & DialerSampleType.Capi) == DialerSampleType.Capi;
        }

        /// <summary>
        /// The test (x | f) == x holds when all bits of f are already in x. So this is true when
        /// all of PhoneDialer's bits, or all of OtherDialer's bits, are set.
        /// </summary>
        public static bool DialFromApp(this DialerSampleType dialerSampleType)
        {
            return ((dialerSampleType | DialerSampleType.PhoneDialer) == dialerSampleType) ||
                ((dialerSampleType | DialerSampleType.OtherDialer) == dialerSampleType);
        }

        public static string GetSampleType(this DialerSampleType dialerSampleType)
        {
            // The order of checks sets the priority when more than one sample flag is set. The
            // names are given by nameof: the enum's aliases share values, so ToString may give another.
            if ((dialerSampleType | DialerSampleType.QuavivioSample) == dialerSampleType)
            {
                return nameof(DialerSampleType.QuavivioSample);
            }
            else if ((dialerSampleType | DialerSampleType.ManualInput) == dialerSampleType)
            {
                return nameof(DialerSampleType.ManualInput);
            }
            else if ((dialerSampleType | DialerSampleType.UniqueCodeInput) == dialerSampleType)
            {
                return nameof(DialerSampleType.UniqueCodeInput);
            }
            else
            {
                return DialerSampleType.Unknown.ToString();
            }
        }

        /// <summary>
        /// Checks run in the order PhoneDialer, OtherDialer, ExternalDialer, so the earlier one
        /// wins when several are set. A value with none of them also reports PhoneDialer.
        /// </summary>
        public static string GetDialerType(this DialerSampleType dialerSampleType)
        {
            if ((dialerSampleType | DialerSampleType.PhoneDialer) == dialerSampleType)
            {
                return nameof(DialerSampleType.PhoneDialer);
            }
            else if ((dialerSampleType | DialerSampleType.OtherDialer) == dialerSampleType)
            {
                return nameof(DialerSampleType.OtherDialer);
            }
            else if ((dialerSampleType | DialerSampleType.ExternalDialer) == dialerSampleType)
            {
                return nameof(DialerSampleType.ExternalDialer);
            }
            else
            {
                return nameof(DialerSampleType.PhoneDialer);
            }
        }
    }

    internal static class PollExtensions
    {
        /// <summary>
        /// Overwrites me with every stored property of src, the same set as the copy constructor.
        /// It logs both id-version strings first, but only when the versions differ.
        /// </summary>
        internal static void CopyFrom(this Poll me, Poll src)
        {
            if(me.PollVersion != src.PollVersion)
            {
                Core.Log.Info("Copying over poll " + me.ToIdVersionString() + " with " + src.ToIdVersionString());
            }
            me.PollId = src.PollId;
            me.PollVersion = src.PollVersion;
            me.QuestionsVersion = src.QuestionsVersion;
            me.Title = src.Title;
            me.TaskType = src.TaskType;
            me.ExpireDate = src.ExpireDate;
            me.AccountId = src.AccountId;
            me.TargetCount = src.TargetCount;
            me.TotalCompletes = src.TotalCompletes;
            me.CountryCode = src.CountryCode;
            me.MinimumLOI = src.MinimumLOI;
            me.DialerType = src.DialerType;
            me.AllowManualInput = src.AllowManualInput;
            me.UseUniqueCode = src.UseUniqueCode;
            me.IsSampleAvailable = src.IsSampleAvailable;
            me.IsSampleDepleted = src.IsSampleDepleted;
            me.LastVerifiedTime = src.LastVerifiedTime;
        }
    }
}
