/*
 * Runs two hourly reminder cycles, one for app upgrades and one for poll data refresh. Each cycle
 * uses one string key three ways: as the storage key for its last acknowledgement time, as the
 * name of its timer, and as the Id of the PeriodicCheckMessage that timer carries. ResumeChecks
 * and PauseChecks start or cancel both cycles off the UI thread. When a timer's message reaches
 * the subscribed handler and the hour has passed, the service sends AppUpgradeNeeded or
 * AppPollRefreshNeeded. A new full-length timer only starts when an outside caller acknowledges.
 */
using System;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.KeyValueStorage.Common;
using GarmeRia.Messaging.Common.Services;
using CATI.Core.Messages;
using CATI.Core.Models;

namespace CATI.Core.Services
{
    public class AppPeriodicCheckService
    {
        private readonly IMessagingService _msgService;
        /// <summary>
        /// Timers here are addressed by the same key constants as storage, so HasTimer, CancelTimer
        /// and StartTimer all refer to one timer per cycle.
        /// </summary>
        private readonly MessagesTimerService _msgTimerService;
        private readonly IKeyValueStorage _keyValueStorage;

        readonly TimeSpan OneMinute = new TimeSpan(0, 1, 0);
        readonly TimeSpan TenMinutes = new TimeSpan(0, 10, 0);
        readonly TimeSpan OneHour = new TimeSpan(1, 0, 0);

        /// <summary>
        /// The handler's switch matches on these values, so a timer message's Id must equal one of
        /// them exactly to be processed.
        /// </summary>
        private const string KEY_LAST_UPGRADE_CHECK = "UpgradeReminderAcknowledgedAt";
        private const string KEY_LAST_POLL_DATA_CHECK = "PollDataVerifiedAt";

        public AppPeriodicCheckService(IMessagingService msgService, MessagesTimerService msgTimerService, IKeyValueStorage keyValueStorage)
        {
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _msgTimerService = msgTimerService ?? throw new ArgumentNullException(nameof(msgTimerService));
            _keyValueStorage = keyValueStorage ?? throw new ArgumentNullException(nameof(keyValueStorage));

            // Subscribing in the constructor lets the messages that the timers carry come back to
            // PeriodicCheckMessageHandler.
            _msgService.Subscribe<PeriodicCheckMessage>(this, PeriodicCheckMessageHandler);
        }

        /// <summary>
        /// Resuming passes false to both checks, so a period that has already run out is only
        /// logged, while a period still running gets a timer for what is left of it.
        /// </summary>
        public void ResumeChecks()
        {
            Log.Info("AppPeriodicCheckService ResumeChecks");

            ThreadHelper.RunOffUiThread(() =>
            {
                ResumePollUpdateCheck();
                ResumeUpgradeNeededCheck();
            });
        }

        /// <summary>
        /// Only the timers are cancelled; the stored timestamps stay, so a later ResumeChecks
        /// recomputes the remaining time from them.
        /// </summary>
        public void PauseChecks()
        {
            Log.Info("AppPeriodicCheckService PauseChecks");

            ThreadHelper.RunOffUiThread(() =>
            {
                PausePollUpdateCheck();
                PauseUpgradeNeededCheck();
            });
        }

        /// <summary>
        /// Passing true here means a period that has run out produces a notification message,
        /// unlike the resume path.
        /// </summary>
        private void PeriodicCheckMessageHandler(IMessagingService msgService, PeriodicCheckMessage msg)
        {
            Log.Info($"AppPeriodicCheckService PeriodicCheckMessageHandler - {msg?.Id ?? "null"}");

            // If the check is triggered reset the last UTC State and schedule another check in the future

            switch (msg.Id)
            {
                case KEY_LAST_UPGRADE_CHECK:
                    CheckAndNotifyForUpgradeNeeded(true);
                    break;
                case KEY_LAST_POLL_DATA_CHECK:
                    CheckAndNotifyForPollUpate(true);
                    break;
                default:
                    Log.Error($"AppPeriodicCheckService received a alert check for {msg.Id} but has no logic to process it");
                    break;
            }
        }

        #region Upgrade Check
        /// <summary>
        /// The same one-hour value sets both the expiry test and the length of the timer started on
        /// acknowledgement.
        /// </summary>
        private TimeSpan GetUpgradeReminderPeriod()
        {
            return TimeSpan.FromHours(1);
        }

        /// <summary>
        /// True for every configured update type other than None.
        /// </summary>
        public bool IsUpgradeNotificationAvailable => CatiApp.Config.UpateType != AppUpdateType.None;

        /// <summary>
        /// True once no acknowledgement has been stored within the last reminder period.
        /// </summary>
        public bool HasUpgradeTimerExpired()
        {
            return UpgradeAlertRemainingTime().TotalSeconds <= 0;
        }

        /// <summary>
        /// Returns the stored acknowledgement time plus the period minus now, clamped at zero. For
        /// example, with an acknowledgement at 10:00 UTC, now 10:40 gives 20 minutes and now 11:05
        /// gives zero. A default DateTime puts the period end far in the past, so the result is
        /// zero.
        /// </summary>
        private TimeSpan UpgradeAlertRemainingTime()
        {
            var remainingTime = new TimeSpan(0);

            var lastUtcTimeStamp = _keyValueStorage.GetDateTime(KEY_LAST_UPGRADE_CHECK, default(DateTime)).Value;
            lastUtcTimeStamp = lastUtcTimeStamp.ToUniversalTime();

            var reminderPeriod = GetUpgradeReminderPeriod();
            var periodEndingUTCTimeStamp = lastUtcTimeStamp.Add(reminderPeriod);
            var now = DateTime.UtcNow;
            if (periodEndingUTCTimeStamp > now)
            {
                remainingTime = periodEndingUTCTimeStamp - now;
            }

            Log.Info($"{nameof(AppPeriodicCheckService)} {nameof(UpgradeAlertRemainingTime)} remaining time {remainingTime}");
            return remainingTime;
        }

        public void AcknowledgeUpgradeNeeded()
        {
            Log.Info($"AppPeriodicCheckService AcknowledgeUpgradeNeeded");
            // Store the time we sent a notification
            var utcTimeStamp = DateTime.UtcNow;
            // Saving the current time first makes UpgradeAlertRemainingTime report a full hour
            // straight away.
            _keyValueStorage.PutDateTime(KEY_LAST_UPGRADE_CHECK, utcTimeStamp);

            // Restart the timer
            _msgTimerService.CancelTimer(KEY_LAST_UPGRADE_CHECK);
            var reminderPeriod = GetUpgradeReminderPeriod();
            // The existing timer is cancelled first so only one timer exists for the key; this one
            // fires after 3600 seconds.
            _msgTimerService.StartTimer(KEY_LAST_UPGRADE_CHECK, new PeriodicCheckMessage(KEY_LAST_UPGRADE_CHECK), reminderPeriod.TotalSeconds, false);
        }

        private void ResumeUpgradeNeededCheck()
        {
            CheckAndNotifyForUpgradeNeeded(false);
        }

        private void PauseUpgradeNeededCheck()
        {
            Log.Info("AppPeriodicCheckService PauseUpgradeNeededCheck");

            _msgTimerService.CancelTimer(KEY_LAST_UPGRADE_CHECK);
        }

        private void CheckAndNotifyForUpgradeNeeded(bool sendNotificationMsg)
        {
            Log.Info($"AppPeriodicCheckService CheckAndNotifyForUpgradeNeeded");

            var remainingTime = UpgradeAlertRemainingTime();
            // A positive remaining time means the current period has not run out yet.
            if (remainingTime.Ticks > 0)
            {
                // Restart timer to today's remaining time
                if (!_msgTimerService.HasTimer(KEY_LAST_UPGRADE_CHECK))
                {
                    // The HasTimer check keeps repeated resumes from stacking timers; the timer
                    // covers just the remainder, e.g. 20 minutes left gives 1200 seconds.
                    _msgTimerService.StartTimer(KEY_LAST_UPGRADE_CHECK, new PeriodicCheckMessage { Id = KEY_LAST_UPGRADE_CHECK }, remainingTime.TotalSeconds, false);
                }
            }
            else
            {
                // With no update type configured, an expired period is acknowledged at once, so a
                // new one-hour timer starts and no message is sent.
                if (!IsUpgradeNotificationAvailable)
                {
                    // This case covers the quiet upgrade scenario where we still need to keep the remider cycle going
                    AcknowledgeUpgradeNeeded();
                }
                else
                {
                    // No timer is started in this branch, so after AppUpgradeNeeded is sent the
                    // cycle stays idle until AcknowledgeUpgradeNeeded is called.
                    if (sendNotificationMsg)
                    {
                        _msgService.Send(new AppUpgradeNeeded());
                    }
                    else
                    {
                        Log.Info("The application needs an update and that update needs to be acknowledged by an outside calling entity");
                    }
                }
            }
        }
        #endregion

        #region Poll Update Check
        private TimeSpan GetPollUpdateReminderPeriod()
        {
            return TimeSpan.FromHours(1);
        }

        public bool HasUpdatePollsTimerExpired()
        {
            return false;
        }

        /// <summary>
        /// Same clamped computation as UpgradeAlertRemainingTime, applied to the poll data key.
        /// </summary>
        private TimeSpan UpdatePollsRemainingTime()
        {
            var lastUtcTimeStamp = _keyValueStorage.GetDateTime(KEY_LAST_POLL_DATA_CHECK, default(DateTime)).Value;
            lastUtcTimeStamp = lastUtcTimeStamp.ToUniversalTime();

            var reminderPeriod = GetPollUpdateReminderPeriod();
            var periodEndingUTCTimeStamp = lastUtcTimeStamp.Add(reminderPeriod);
            var now = DateTime.UtcNow;
            var remainingTime = new TimeSpan(0);
            if (periodEndingUTCTimeStamp > now)
            {
                remainingTime = periodEndingUTCTimeStamp - now;
            }

            Log.Info($"{nameof(AppPeriodicCheckService)} {nameof(UpdatePollsRemainingTime)} remaining time {remainingTime}");
            return remainingTime;
        }

        /// <summary>
        /// Stores the current time and replaces any running poll timer with a new one-hour timer,
        /// the same steps as AcknowledgeUpgradeNeeded.
        /// </summary>
        public void AcknowledgePollsUpdate()
        {
            Log.Info($"AppPeriodicCheckService AcknowledgePollsUpdate");
            // Store the time we sent a notification
            var utcTimeStamp = DateTime.UtcNow;
            _keyValueStorage.PutDateTime(KEY_LAST_POLL_DATA_CHECK, utcTimeStamp);

            // Restart the timer
            _msgTimerService.CancelTimer(KEY_LAST_POLL_DATA_CHECK);
            var reminderPeriod = GetPollUpdateReminderPeriod();
            _msgTimerService.StartTimer(KEY_LAST_POLL_DATA_CHECK, new PeriodicCheckMessage(KEY_LAST_POLL_DATA_CHECK), reminderPeriod.TotalSeconds, false);
        }

        private void ResumePollUpdateCheck()
        {
            CheckAndNotifyForPollUpate(false);
        }

        private void PausePollUpdateCheck()
        {
            Log.Info("AppPeriodicCheckService PauseUpgradeNeededCheck");

            _msgTimerService.CancelTimer(KEY_LAST_POLL_DATA_CHECK);
        }

        /// <summary>
        /// The work runs in its own off-UI-thread call, so the method can return before the check
        /// finishes. There is no automatic acknowledgement here: an expired period either sends
        /// AppPollRefreshNeeded or is only logged.
        /// </summary>
        private void CheckAndNotifyForPollUpate(bool sendNotificationMsg)
        {
            Log.Info($"AppPeriodicCheckService CheckAndNotifyForPollUpate");

            ThreadHelper.RunOffUiThread(() =>
            {
                var remainingTime = UpdatePollsRemainingTime();
                if (remainingTime.Ticks > 0)
                {
                    // Restart timer to today's remaining time
                    if (!_msgTimerService.HasTimer(KEY_LAST_POLL_DATA_CHECK))
                    {
                        // Started only when no poll timer exists, for the remaining seconds of the
                        // current period.
                        _msgTimerService.StartTimer(KEY_LAST_POLL_DATA_CHECK, new PeriodicCheckMessage { Id = KEY_LAST_POLL_DATA_CHECK }, remainingTime.TotalSeconds, false);
                    }
                }
                else
                {
                    if (sendNotificationMsg)
                    {
                        _msgService.Send(new AppPollRefreshNeeded());
                    }
                    else
                    {
                        Log.Info("The application needs an update and that update needs to be acknowledged by an outside calling entity");
                    }
                }
            });
        }
        #endregion
    }

    /// <summary>
    /// Carries a cycle key as Id. The check methods set it through the initializer and the
    /// acknowledge methods use the string constructor, and both give the same Id.
    /// </summary>
    public class PeriodicCheckMessage : GarmeRia.Messaging.Common.MessageBase
    {
        public PeriodicCheckMessage() { }
        public PeriodicCheckMessage(string id)
        {
            Id = id;
        }
        public string Id { get; set; }
    }
}
