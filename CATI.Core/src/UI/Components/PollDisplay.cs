/*
 * Wraps a survey Poll in bindable values for the UI (id, version, display name, estimated LOI and
 * sample state), and raises change notices through NotifyBase's SetProperty and NotifyWatchers.
 * CreatePollDisplay builds a display from a poll and fills it with UpdateFrom, which can later
 * copy a newer poll's values onto the same display. UpdateFrom also writes QuestionsVersion and
 * LastVerifiedTime onto the wrapped Poll itself. It sets IsSampleAvailable before SampleState,
 * because the IsSampleAvailable setter may adjust SampleState, and the value from GetSampleState
 * must win. SampleStateText is derived from the wrapped Poll and SampleState, so it is
 * re-announced whenever either sample property changes.
 */
using GarmeRia.Core;
using GarmeRia.Package.Survey.Extensions;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.ViewModels;

namespace CATI.Core.UI.Components
{
    public class PollDisplay : NotifyBase
    {
        private long _pollId;
        private int _pollVersion;
        private string _name;
        private string _estimatedLoi;
        private SampleState _sampleState;
        private bool _isSampleAvailable;

        /// <summary>
        /// Sets only Poll and PollId, so the other values stay at their defaults until UpdateFrom
        /// runs, as CreatePollDisplay does right away.
        /// </summary>
        public PollDisplay(Poll poll)
        {
            Poll = poll;
            PollId = poll.PollId;
        }

        /// <summary>
        /// Copies every displayed value, with IsSampleAvailable set last: if the source holds false
        /// with SampleState Available, the copy ends up NotAvailable through that setter.
        /// </summary>
        public PollDisplay(PollDisplay pollDisplay)
        {
            Poll = pollDisplay.Poll;
            PollId = pollDisplay.PollId;
            PollVersion = pollDisplay.PollVersion;
            Name = pollDisplay.Name;
            EstimatedLoi = pollDisplay.EstimatedLoi;
            SampleState = pollDisplay.SampleState;
            IsSampleAvailable = pollDisplay.IsSampleAvailable;
        }

        public Poll Poll { get; }

        public long PollId
        {
            get => _pollId;
            set => SetProperty(ref _pollId, value);
        }

        public int PollVersion
        {
            get => _pollVersion;
            set => SetProperty(ref _pollVersion, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string EstimatedLoi
        {
            get => _estimatedLoi;
            set => SetProperty(ref _estimatedLoi, value);
        }

        public SampleState SampleState
        {
            get => _sampleState;
            set
            {
                SetProperty(ref _sampleState, value);
                // SampleStateText has no backing field, so bound views only refresh it when it is
                // announced here.
                NotifyWatchers(nameof(SampleStateText));
            }
        }

        /// <summary>
        /// Returns null for CAPI polls and for any state not handled below; otherwise it returns a
        /// translated text, with the English fallback used when a key has no translation.
        /// </summary>
        public string SampleStateText
        {
            get
            {
                var isCapi = Poll.IsCapi();
                if (isCapi)
                {
                    return null;
                }

                if (SampleState == SampleState.DepletedRemote)
                {
                    return Translate.GetTranslation("survey.sample_depleted", "Sample: Depleted");
                }

                if (SampleState == SampleState.ManualInput)
                {
                    return Translate.GetTranslation("survey.sample_manual_input", "Sample: Manual Input");
                }

                if (SampleState == SampleState.NotAvailable)
                {
                    return Translate.GetTranslation("survey.sample_unavailable", "Sample: Not Available");
                }

                if (SampleState == SampleState.Available)
                {
                    return Translate.GetTranslation("survey.sample_available", "Sample: Available");
                }

                return null;
            }
        }

        public bool IsSampleAvailable
        {
            get => _isSampleAvailable;
            set
            {
                SetProperty(ref _isSampleAvailable, value);
                // Keeps SampleState consistent with availability: false with Available becomes
                // NotAvailable, and true with DepletedRemote becomes Available.
                if (!_isSampleAvailable && SampleState == SampleState.Available)
                {
                    //if sample is not available and state was showing it was available properly set to NA
                    SampleState = SampleState.NotAvailable;
                }
                else if (_isSampleAvailable && SampleState == SampleState.DepletedRemote)
                {
                    //Edge case where sample had a sample depleted state but was updated with a new version of the poll where sample
                    //is now new and available again
                    SampleState = SampleState.Available;
                }
                else
                {
                    // The branches above notify through the SampleState setter, so only this path
                    // needs to refresh the text itself.
                    NotifyWatchers(nameof(SampleStateText));
                }
            }
        }

        /// <summary>
        /// For example, PollId 42 with PollVersion 3 gives "42-3".
        /// </summary>
        public string ToIdVersionString() => string.Format($"{PollId}-{PollVersion}");
    }

    public static class PollDisplayExtensions
    {
        public static PollDisplay CreatePollDisplay(this Poll p, bool? isLocalSampleDepleted = null)
        {
            var pd = new PollDisplay(p);
            pd.UpdateFrom(p, isLocalSampleDepleted);
            return pd;
        }

        public static void UpdateFrom(this PollDisplay pd, Poll p, bool? isLocalSampleDepleted = null)
        {
            // A mismatch is only logged; the update goes on and overwrites PollId, while Poll
            // still refers to the poll the display was built with.
            if (p.PollId != pd.PollId)
            {
                Log.Critical(
                    "Trying to update a poll with another poll whose pollId does not match.  This means the underlying poll may not match the public variable in PollDisply.");
            }

            pd.PollId = p.PollId;
            pd.PollVersion = p.PollVersion;
            // The wrapped Poll is updated in place rather than replaced, so callers holding
            // pd.Poll see the new questions version.
            pd.Poll.QuestionsVersion = p.QuestionsVersion;
            pd.Name = p.GetDisplayName();
            pd.IsSampleAvailable = p.IsSampleAvailable;
            // Overwrites any adjustment the IsSampleAvailable setter made just above, so the final
            // state always comes from GetSampleState.
            pd.SampleState = p.GetSampleState(isLocalSampleDepleted);
            pd.Poll.LastVerifiedTime = p.LastVerifiedTime;
            // MinimumLOI replaces the #LOI# placeholder; for "12" the fallback reads "Estimated
            // LOI: 12 min". A null or empty value clears the text.
            if (!string.IsNullOrEmpty(p.MinimumLOI))
            {
                pd.EstimatedLoi = Translate.GetTranslation("survey.sample_estimated_loi", "Estimated LOI: #LOI# min",
                    new System.Collections.Generic.Dictionary<string, string> {["LOI"] = p.MinimumLOI});
            }
            else
            {
                pd.EstimatedLoi = null;
            }
        }

        private static string GetDisplayName(this Poll p)
        {
            // A null title becomes an empty string.
            return p.Title ?? "";
        }
    }
}
