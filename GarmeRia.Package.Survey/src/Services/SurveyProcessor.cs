using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using Newtonsoft.Json;
using GpPoll = GarmeRia.Quavivio.GpProcessor.Common.Models.Poll;
using Poll = GarmeRia.Package.Survey.Models.Poll;

namespace GarmeRia.Package.Survey.Services
{
    /// <summary>
    /// Runs an interview over a survey context: starts it, takes each answer and moves to the
    /// next question by the answered question's skip rules (else by order), goes back with
    /// previous, changes language, and hands out the responses to upload.
    /// </summary>
    public class SurveyProcessor
    {
        private const string Open_State = "Open";
        private const string Removed_State = "Removed";
        private const string Running_State = "Running";
        private const string Completed_State = "Completed";

        private readonly IQuavivioProcessorActionExecuter _actionExecuter;
        private readonly SurveyCacher _surveyCacher;

        public SurveyProcessor(IQuavivioProcessorActionExecuter actionExecuter)
        {
            _actionExecuter = actionExecuter ?? throw new ArgumentNullException(nameof(actionExecuter));
        }

        /// <summary>
        /// A processor that also keeps the interviews on the device through surveyCacher.
        /// </summary>
        public SurveyProcessor(IQuavivioProcessorActionExecuter actionExecuter, SurveyCacher surveyCacher) : this(actionExecuter)
        {
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
        }

        /// <summary>
        /// The version of the survey processor.
        /// </summary>
        public string GpVersion => _actionExecuter.GetType().Assembly.GetName().Version.ToString();

        /// <summary>
        /// A new running assignment of the user to poll.
        /// </summary>
        public PollUserPoll CreateGenericPollUserPoll(Poll poll, string userGuid, string language)
        {
            return Assign(new PollUserPoll(poll), userGuid, language);
        }

        /// <summary>
        /// A new running assignment of the user to the context's poll.
        /// </summary>
        public PollUserPoll CreateGenericPollUserPoll(GpPoll poll, string userGuid, string language)
        {
            var pollUserPoll = new PollUserPoll
            {
                PollId = poll.Id,
                PollVersion = (int)poll.Version,
                QuestionsVersion = poll.QuestionsVersion,
                ClientTitle = poll.PublicName,
                TaskType = poll.TaskType,
                ExpireTime = poll.ExpireDate
            };
            return Assign(pollUserPoll, userGuid, language);
        }

        /// <summary>
        /// The respondent of an interview.
        /// </summary>
        public ContextUser CreateGenericContextUser(long userId, string userGuid, string mobileNumber)
        {
            return new ContextUser { UserId = userId, UserGuid = userGuid, MobileNumber = mobileNumber };
        }

        /// <summary>
        /// A new, empty interview of pollUserPoll. The interviewer is taken from previousContext's
        /// interview when there is one.
        /// </summary>
        public ContextUserPollState CreateGenericUserPollState(string mobileNumber, PollUserPoll pollUserPoll, QuavivioSurveyContext previousContext, Dictionary<string, string> demographics)
        {
            return new ContextUserPollState
            {
                Id = Guid.NewGuid().ToString(),
                PollId = pollUserPoll.PollId.ToString(),
                PollVersion = pollUserPoll.PollVersion,
                TaskType = pollUserPoll.TaskType,
                UserId = pollUserPoll.UserGuid,
                EnumeratorId = previousContext?.UserPollState?.EnumeratorId,
                MobileNumber = mobileNumber,
                Language = pollUserPoll.Language,
                State = Running_State,
                CreatedDate = DateTime.UtcNow,
                UserExistingDemographics = demographics ?? new Dictionary<string, string>()
            };
        }

        /// <summary>
        /// A copy of previousContext's interview under a new id, with its answers (each under a
        /// new id, all to be uploaded again), running again, for the respondent of pollUserPoll.
        /// historicData is added to the known demographics.
        /// </summary>
        public ContextUserPollState CopyUserPollStateForResume(string mobileNumber, PollUserPoll pollUserPoll, QuavivioSurveyContext previousContext, Dictionary<string, string> historicData)
        {
            var copy = JsonConvert.DeserializeObject<ContextUserPollState>(JsonConvert.SerializeObject(previousContext.UserPollState));
            copy.Id = Guid.NewGuid().ToString();
            copy.UserId = pollUserPoll.UserGuid;
            copy.MobileNumber = mobileNumber;
            copy.State = Running_State;
            copy.CreatedDate = DateTime.UtcNow;
            copy.LastSync = null;
            foreach (var response in copy.Responses)
            {
                response.Id = response._id = GpProcessorHelper.GenerateUserResponseID();
            }
            foreach (var pair in historicData ?? new Dictionary<string, string>())
            {
                copy.UserExistingDemographics[pair.Key] = pair.Value;
            }
            return copy;
        }

        /// <summary>
        /// Starts the interview and returns the first question (the lowest order). A context whose
        /// interview is missing or already has answers gets a new one; an empty prepared one (a
        /// call-back) is kept. extraData is kept with the interview.
        /// </summary>
        public OutboundQuaviVioMessage StartSurvey(PollUserPoll pollUserPoll, QuavivioSurveyContext context, string mobileNumber, Dictionary<string, string> userDemographics, IDictionary<string, object> extraData)
        {
            if (context.UserPollState == null || context.UserPollState.Responses.Count > 0)
            {
                context.UserPollState = CreateGenericUserPollState(mobileNumber, pollUserPoll, context, userDemographics);
            }
            if (extraData != null && extraData != context.UserPollState.ClientData)
            {
                foreach (var pair in extraData)
                {
                    context.UserPollState.ClientData[pair.Key] = pair.Value;
                }
            }
            return Ask(context, context.Questions.OrderBy(q => q.Order).FirstOrDefault());
        }

        /// <summary>
        /// The question the interview stopped at.
        /// </summary>
        public OutboundQuaviVioMessage ResumeSurvey(QuavivioSurveyContext context)
        {
            var current = context.UserPollState.CurrentUserResponse;
            return _actionExecuter.BuildMessage(context, context.Questions.FirstOrDefault(q => q.PollQuestionInstanceId == current?.PollQuestionInstanceId));
        }

        /// <summary>
        /// Keeps answer to the shown question and returns the next one: the GoTo of the first of
        /// its skip rules that holds, else the next by order. "END", or no next question, ends the
        /// survey (ResponseType ThankYouMsg) and completes the interview. metaData is kept with
        /// the interview.
        /// </summary>
        public Task<OutboundQuaviVioMessage> ProcessSurveyAnswerAsync(QuavivioSurveyContext context, OutboundQuaviVioMessage currentMessage, string answer, IDictionary<string, string> metaData = null)
        {
            var state = context.UserPollState;
            var question = context.Questions.First(q => q.PollQuestionInstanceId == currentMessage.PollQuestionInstanceId);
            var response = state.CurrentUserResponse?.PollQuestionInstanceId == question.PollQuestionInstanceId ? state.CurrentUserResponse : NewResponse(context, question);
            response.AnswerText = answer;
            response.State = "Answered";
            response.UpdatedDate = DateTime.UtcNow;
            response.Matches = GetMatches(question, state.Language, answer);
            state.Responses.Add(response);
            foreach (var pair in metaData ?? new Dictionary<string, string>())
            {
                state.Metadata[pair.Key] = pair.Value;
            }

            var next = GetNextQuestion(context, question);
            if (next == null)
            {
                state.State = Completed_State;
                return Task.FromResult(_actionExecuter.BuildMessage(context, null));
            }
            return Task.FromResult(Ask(context, next));
        }

        /// <summary>
        /// Takes back the last standing answer and returns its question again, with that answer
        /// preset. With no answer to take back, the shown question is returned.
        /// </summary>
        public Task<OutboundQuaviVioMessage> PreviousSurveyQuestionAsync(QuavivioSurveyContext context)
        {
            var state = context.UserPollState;
            var last = state.ActiveResponses.LastOrDefault(r => r.State == "Answered");
            if (last == null)
            {
                return Task.FromResult(ResumeSurvey(context));
            }

            last.State = Removed_State;
            last.UpdatedDate = DateTime.UtcNow;
            state.State = Running_State;
            var question = context.Questions.First(q => q.PollQuestionInstanceId == last.PollQuestionInstanceId);
            var message = Ask(context, question);
            state.CurrentUserResponse.AnswerText = last.AnswerText;
            return Task.FromResult(message);
        }

        /// <summary>
        /// Asks the rest of the survey in language, starting with the shown question again.
        /// </summary>
        public Task<OutboundQuaviVioMessage> ChangeLanguageAsync(QuavivioSurveyContext context, string language)
        {
            context.UserPollState.Language = language;
            if (context.UserPollState.CurrentUserResponse != null)
            {
                context.UserPollState.CurrentUserResponse.Language = language;
            }
            return Task.FromResult(ResumeSurvey(context));
        }

        /// <summary>
        /// The responses changed after since (all of them when since is null), to upload.
        /// </summary>
        public IList<ContextUserResponse> GetUserResponses(QuavivioSurveyContext context, DateTime? since = null)
        {
            return context.UserPollState.Responses.Where(r => since == null || r.UpdatedDate > since.Value).ToList();
        }

        /// <summary>
        /// When the responses were last queued for upload.
        /// </summary>
        public DateTime? GetLastSync(QuavivioSurveyContext context)
        {
            return context.UserPollState.LastSync;
        }

        /// <summary>
        /// Records when the responses were queued for upload.
        /// </summary>
        public void SetLastSync(QuavivioSurveyContext context, DateTime lastSync)
        {
            context.UserPollState.LastSync = lastSync;
        }

        /// <summary>
        /// Stores the interview's state on the device with its progress: running is in
        /// progress, paused is paused, any other state (completed or a disposition) is completed.
        /// </summary>
        public Task SaveSurveyStateAsync(QuavivioSurveyContext context)
        {
            var status = context.UserPollState.State == Running_State ? PollStatus.InProgress
                : context.UserPollState.State == nameof(PollStatus.Paused) ? PollStatus.Paused
                : PollStatus.Completed;
            return _surveyCacher.SaveUserPollStateAsync(context, status);
        }

        /// <summary>
        /// The stored interview: its poll's survey context with, when withUserPollState, its state.
        /// Null when the interview or its context is not on the device.
        /// </summary>
        public async Task<QuavivioSurveyContext> LoadPoll(string userPollStateId, bool withUserPollState)
        {
            var progress = await _surveyCacher.GetPollProgressAsync(userPollStateId);
            if (progress == null)
            {
                return null;
            }
            return withUserPollState ? await LoadInProgressPoll(progress) : await _surveyCacher.LoadPollContextAsync(progress);
        }

        /// <summary>
        /// The stored interview of pollProgress with its state, or null when its context is not
        /// on the device.
        /// </summary>
        public async Task<QuavivioSurveyContext> LoadInProgressPoll(PollProgress pollProgress)
        {
            var context = await _surveyCacher.LoadPollContextAsync(pollProgress);
            if (context != null)
            {
                context.UserPollState = await _surveyCacher.LoadUserPollStateAsync(pollProgress);
            }
            return context;
        }

        /// <summary>
        /// The progress of every interview on the device.
        /// </summary>
        public Task<IList<PollProgress>> GetAllProgressRecords()
        {
            return _surveyCacher.GetAllPollProgressAsync();
        }

        /// <summary>
        /// Deletes the interview's progress and stored state.
        /// </summary>
        public Task RemoveProgressRecord(PollProgress pollProgress)
        {
            return _surveyCacher.RemovePollProgressAsync(pollProgress);
        }

        private static PollUserPoll Assign(PollUserPoll pollUserPoll, string userGuid, string language)
        {
            pollUserPoll.Id = Guid.NewGuid().ToString();
            pollUserPoll.UserGuid = userGuid;
            pollUserPoll.Language = language;
            pollUserPoll.CreatedDate = DateTime.UtcNow;
            pollUserPoll.PollState = PollUserPoll.STATE_RUNNING;
            return pollUserPoll;
        }

        /// <summary>
        /// Makes question the shown one and returns its message.
        /// </summary>
        private OutboundQuaviVioMessage Ask(QuavivioSurveyContext context, QuestionModel question)
        {
            var message = _actionExecuter.BuildMessage(context, question);
            context.UserPollState.CurrentUserResponse = NewResponse(context, question);
            context.UserPollState.CurrentUserResponse.QuestionText = message.Message.Text;
            return message;
        }

        private static ContextUserResponse NewResponse(QuavivioSurveyContext context, QuestionModel question)
        {
            string id = GpProcessorHelper.GenerateUserResponseID();
            return new ContextUserResponse
            {
                Id = id,
                _id = id,
                PollQuestionInstanceId = question.PollQuestionInstanceId,
                QuestionName = question.Name,
                QuestionType = question.QuestionType,
                Language = context.UserPollState.Language,
                LoopId = context.UserPollState.QuestionLoop?.LoopId,
                State = Open_State,
                CreatedDate = DateTime.UtcNow,
                UpdatedDate = DateTime.UtcNow
            };
        }

        /// <summary>
        /// The options an answer chose: each comma-separated part that is an option's category.
        /// An answer to a question without options matches as its value.
        /// </summary>
        private static List<ResponseMatch> GetMatches(QuestionModel question, string language, string answer)
        {
            var options = (question.LanguageQuestions.FirstOrDefault(l => l.Language == language) ?? question.LanguageQuestions.FirstOrDefault())?.Answers;
            if (options == null || options.Count == 0)
            {
                return new List<ResponseMatch> { new ResponseMatch { MatchedValues = { new MatchedValue { Value = answer } } } };
            }
            return (answer ?? "").Split(',').Select(part => part.Trim())
                .Where(part => options.Any(o => o.Category == part))
                .Select(part => new ResponseMatch { Category = part, MatchedValues = { new MatchedValue { Value = part } } })
                .ToList();
        }

        private static QuestionModel GetNextQuestion(QuavivioSurveyContext context, QuestionModel question)
        {
            var rule = question.SkipRules.FirstOrDefault(r => PathProcessor.EvaluateExpression(context, r.Condition) == bool.TrueString);
            if (rule != null)
            {
                return rule.GoTo == SkipRule.End ? null : context.Questions.First(q => q.Name == rule.GoTo);
            }
            return context.Questions.Where(q => q.Order > question.Order).OrderBy(q => q.Order).FirstOrDefault();
        }
    }
}
