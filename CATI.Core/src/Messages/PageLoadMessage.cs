/*
 * Defines a message that names a page to load and carries optional extra data. Also declares the
 * enums used for app actions, callbacks, loading progress, pages, survey actions and poll
 * messages.
 */
using GarmeRia.Messaging.Common;
using System.Collections.Generic;

namespace CATI.Core.Messages
{
    public class PageLoadMessage : MessageBase
    {
        public PageLoad Load { get; }
        public IDictionary<string, object> ExtraData { get; }

        /// <summary>
        /// ExtraData stays null when it is omitted, so readers must handle a null dictionary.
        /// </summary>
        public PageLoadMessage(PageLoad load, IDictionary<string, object> extraData = null)
        {
            Load = load;
            ExtraData = extraData;
        }
    }

    public enum AppAction { Enter, UpdateInfoFlow, UpdateCallbackCount, BackButton, LogOut, Refresh, SyncEntries, NotificationReceived }

    public enum AppCallBackMessageType { NotifyAs }

    public enum LoadingProgressState { InProgress, Finished, Failed }

    /// <summary>
    /// Interview loads built by InterviewPageLoadConsts.CreatePageLoadMessage carry the survey
    /// context and dialing data.
    /// </summary>
    public enum PageLoad { Tasks, Interview, CallBack, CaseLog, Stats, Billing, Settings }

    public enum CatiSurveyAction { LoadSurvey, StartSurvey, LoadQuestion }

    public enum CatiPollMessageType { UpdateDashboard, POLL_UPDATED }
}
