// The survey context as JSON (Newtonsoft, names as below, matched ignoring case; the server sends
// Poll, Questions and PollDispositions, the app adds User and UserPollState):
// {
//   "Poll": { "Id": 7, "Version": 1, "QuestionsVersion": 1, "PublicName": "…", "TaskType": "CATI",
//             "DefaultLanguage": "en", "ExpireDate": "2027-01-01T00:00:00Z",
//             "PollMetadata": { "AllowManualInput": "True", "TopupText": "…", "Channel": "…" },
//             "CallBackSettings": { "resumePastMidnight": false,
//                 "verificationResource": { "en": { "introductionText": "…", "confirmationText": "…" } } } },
//   "Questions": [ { "Id": 1, "PollQuestionInstanceId": 101, "Name": "Q1", "QuestionType": "SingleChoice",
//       "Order": 1, "IsLoopMerge": false,
//       "QuestionGroup": { "Id": 1, "IsRandomQuestions": false, "IsAnchored": false, "IsLoopMerge": false, "LoopActions": [] },
//       "LanguageQuestions": [ { "Language": "en", "Text": "Age? #Q0#",
//           "Answers": [ { "Category": "1", "Text": "Under 18", "Culture": null, "Triggers": null } ],
//           "LoopActions": [ { "MaxLoops": 0, "LoopActionOptions": [ { "QuestionName": "Q0", "Fields": [] } ] } ],
//           "MaxdiffActions": null, "ConjointActions": null } ],
//       "SkipRules": [ { "Condition": "Q1 = 1", "GoTo": "END" } ] } ],
//   "PollDispositions": [ { "Id": 1, "PollId": 7, "DispositionText": "Refusal", "PollState": "Refusal",
//       "RequireComment": false, "Language": "en", "DemographicName": null, "DemographicValue": null } ],
//   "User": { "UserId": 0, "UserGuid": "…", "MobileNumber": "…" },
//   "UserPollState": { "Id": "…", "PollId": "7", "PollVersion": 1, "TaskType": "CATI", "UserId": "…",
//       "EnumeratorId": "…", "MobileNumber": "…", "Language": "en", "State": "Running", "CreatedDate": "…",
//       "ExpireDate": null, "DRLId": 0, "IsOffline": null, "LastSync": null, "Metadata": {}, "ClientData": {},
//       "UserExistingDemographics": {}, "UserPollStateDemographics": {},
//       "Responses": [ { "Id": "…", "_id": "…", "PollQuestionInstanceId": 101, "QuestionName": "Q1",
//           "QuestionText": "…", "QuestionType": "SingleChoice", "AnswerText": "1", "LoopId": null,
//           "Language": "en", "State": "Answered", "DemographicField": null,
//           "Matches": [ { "Category": "1", "OriginalCategory": null, "MatchedValues": [ { "Value": "1" } ] } ],
//           "CreatedDate": "…", "UpdatedDate": "…" } ],
//       "CurrentUserResponse": { …a response, "State": "Open"… }, "QuestionLoop": null, "ReContacts": null },
//   "FolderPath": null
// }
using System;
using System.Collections.Generic;
using System.Linq;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using Newtonsoft.Json;

namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// A downloaded survey: the poll (with its call-back settings), its questions with their
    /// options per language and skip rules, its dispositions, and the interview in progress with its
    /// answers.
    /// </summary>
    public class QuavivioSurveyContext
    {
        /// <summary>
        /// The poll.
        /// </summary>
        public Poll Poll { get; set; }

        /// <summary>
        /// The questions, in any order (QuestionModel.Order gives theirs).
        /// </summary>
        public List<QuestionModel> Questions { get; set; } = new List<QuestionModel>();

        /// <summary>
        /// The outcomes the interviewer can give.
        /// </summary>
        public List<PollDisposition> PollDispositions { get; set; } = new List<PollDisposition>();

        /// <summary>
        /// The respondent.
        /// </summary>
        public ContextUser User { get; set; }

        /// <summary>
        /// The interview in progress.
        /// </summary>
        public ContextUserPollState UserPollState { get; set; }

        /// <summary>
        /// The folder the context is saved in on the device.
        /// </summary>
        public string FolderPath { get; set; }

        /// <summary>
        /// The respondent's guid (User.UserGuid).
        /// </summary>
        [JsonIgnore]
        public string Uid => User?.UserGuid;

        /// <summary>
        /// The role the interviewer has in this survey, as the server sends it.
        /// </summary>
        public long SurveyUserRoleId { get; set; }

        /// <summary>
        /// The respondent's address as LocVox found it on a visit.
        /// </summary>
        public MobileAddressInfo MobileAddressInfo { get; set; }

        /// <summary>
        /// The call-back settings, null when the poll has none.
        /// </summary>
        public CallBackSettings GetCallBackSettings()
        {
            return Poll?.CallBackSettings;
        }

        /// <summary>
        /// The poll's top-up text ("TopupText" metadata), or "".
        /// </summary>
        public string GetPollTopupText()
        {
            return GetMetadata("TopupText") ?? "";
        }

        /// <summary>
        /// True when the poll runs over SMS or WhatsApp ("Channel" metadata).
        /// </summary>
        public bool IsSMSOrWhatsApp()
        {
            string channel = GetMetadata("Channel");
            return "SMS".Equals(channel, StringComparison.OrdinalIgnoreCase) || "WhatsApp".Equals(channel, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True for a telephone (CATI) poll.
        /// </summary>
        public bool IsCati()
        {
            return Poll?.TaskType == "CATI";
        }

        /// <summary>
        /// True for a face-to-face (CAPI) poll.
        /// </summary>
        public bool IsCapi()
        {
            return Poll?.TaskType == "CAPI";
        }

        /// <summary>
        /// The options of the survey's "ChangeLanguage" question (each with its Culture) in the
        /// current language, or null when the survey has no such question.
        /// </summary>
        public IEnumerable<Answer> GetChangeLanguageAnswers()
        {
            var question = Questions.FirstOrDefault(q => "ChangeLanguage".Equals(q.QuestionType, StringComparison.OrdinalIgnoreCase));
            var languageQuestion = question?.LanguageQuestions.FirstOrDefault(l => l.Language == UserPollState?.Language)
                ?? question?.LanguageQuestions.FirstOrDefault();
            return languageQuestion?.Answers;
        }

        /// <summary>
        /// How the interview ended: Completed, Incomplete while it still runs, else Invalid
        /// (e.g. Ineligible, Refusal).
        /// </summary>
        [JsonIgnore]
        public InterviewStatusE InterviewStatus
        {
            get
            {
                switch (UserPollState?.State)
                {
                    case "Completed": return InterviewStatusE.Completed;
                    case null:
                    case "Running": return InterviewStatusE.Incomplete;
                    default: return InterviewStatusE.Invalid;
                }
            }
        }

        /// <summary>
        /// Keeps the phone call states seen during the interview with it, in ClientData
        /// "PhoneStatuses". Callers pass the whole list, so it replaces the one kept before.
        /// </summary>
        public void AddPhoneStatuses(IEnumerable<object> phoneStatuses)
        {
            UserPollState.ClientData["PhoneStatuses"] = phoneStatuses.ToList();
        }

        private string GetMetadata(string key)
        {
            string value = null;
            Poll?.PollMetadata?.TryGetValue(key, out value);
            return value;
        }
    }
}
