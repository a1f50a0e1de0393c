using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CATI.Core.Network;
using GarmeRia.Package.Translator;
using Xamarin.Forms;

namespace CATI.Core.UI.Components
{
    /// <summary>
    /// Screen-side wrapper around one case log entry: its dates in local time, its survey state and
    /// sync status as text and colour, and whether its data looks lost.
    /// </summary>
    public class CaseLogDisplay
    {
        /// <summary>
        /// Sync statuses of a record whose data has not reached the server yet.
        /// </summary>
        private static readonly string[] PendingSyncStatuses =
        {
            CaseLog.LOCAL_SYNC_STATUS_NEW,
            CaseLog.LOCAL_SYNC_STATUS_IN_PROGRESS,
            CaseLog.LOCAL_SYNC_STATUS_UNSYNCED,
            CaseLog.LOCAL_SYNC_STATUS_PROCESSING,
            CaseLog.LOCAL_SYNC_STATUS_NEEDS_SYNC,
            CaseLog.LOCAL_SYNC_STATUS_NOT_SYNCED,
        };

        /// <summary>
        /// Wraps <paramref name="caseLog"/>; IsLocal starts as the record's own value.
        /// </summary>
        public CaseLogDisplay(CaseLog caseLog)
        {
            CaseLogData = caseLog;
            IsLocal = caseLog.IsLocal;
        }

        /// <summary>The wrapped record.</summary>
        public CaseLog CaseLogData { get; }

        /// <summary>The poll's id.</summary>
        public string PollId => CaseLogData.PollId;

        /// <summary>The interview's id.</summary>
        public string UserPollStateId => CaseLogData.UserPollStateId;

        /// <summary>Whether this device holds the interview's data.</summary>
        public bool IsLocal { get; set; }

        /// <summary>
        /// Whether the interview was done offline; null when the record does not say.
        /// </summary>
        public bool? IsOffline => bool.TryParse(CaseLogData.IsOffline, out bool offline) ? offline : (bool?)null;

        /// <summary>
        /// A record the server still has as running that this device does not hold: its answers
        /// are on another device or were removed from this one.
        /// </summary>
        public bool LostData => !IsLocal && "Running".Equals(CaseLogData.PollState);

        /// <summary>Whether the interview's data has reached the server.</summary>
        public bool IsSynced => Array.IndexOf(PendingSyncStatuses, CaseLogData.SyncStatus) < 0;

        /// <summary>The sync status as text.</summary>
        public string SyncStatusText => IsSynced
            ? Translate.GetTranslation("caselog.synced", "Synced")
            : Translate.GetTranslation("caselog.not_synced", "Not synced");

        /// <summary>Green once synced, red before.</summary>
        public Color SyncStatusColor => GetColor(IsSynced ? "SecondaryGreen" : "PrimaryRed");

        /// <summary>The survey state as text.</summary>
        public string SurveyStateDisplay => string.IsNullOrEmpty(CaseLogData.PollState)
            ? null
            : Translate.GetTranslation("caselog.state_" + CaseLogData.PollState.ToLowerInvariant(), CaseLogData.PollState);

        /// <summary>Red when the data looks lost, otherwise dark gray.</summary>
        public Color SurveyStateColor => GetColor(LostData ? "PrimaryRed" : "PrimaryDarkGray");

        /// <summary>The colour of the created date.</summary>
        public Color SurveyCreateDateColor => GetColor("PrimaryGray");

        /// <summary>The call date in local time.</summary>
        public DateTime LocalCallDate => ToLocal(CaseLogData.CallDate);

        /// <summary>The created date in local time.</summary>
        public DateTime LocalSurveyCreatedDate => ToLocal(CaseLogData.CreatedDateTime);

        /// <summary>The addresses of the interview's recordings, if any.</summary>
        public IList<string> AudioSources { get; set; }

        /// <summary>The players of AudioSources, made the first time the details open.</summary>
        public ObservableCollection<CaseLogAudioPlayer> AudioPlayers { get; set; }

        /// <summary>
        /// Marks the players as no longer on display.
        /// </summary>
        public void OnDisappearing()
        {
            if (AudioPlayers != null)
            {
                foreach (CaseLogAudioPlayer player in AudioPlayers)
                {
                    player.IsApearing = false;
                }
            }
        }

        /// <summary>
        /// A local time is kept; a UTC or unspecified one is taken as UTC.
        /// </summary>
        private static DateTime ToLocal(DateTime date)
        {
            return date.Kind == DateTimeKind.Local ? date : DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
        }

        private static Color GetColor(string key)
        {
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out object value) && value is Color color
                ? color
                : Color.Default;
        }
    }
}
