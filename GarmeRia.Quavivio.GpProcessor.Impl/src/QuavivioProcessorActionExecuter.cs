/*
 * Estimates how far a respondent has got through a survey and fills template tags in outgoing
 * message text. GetProgress weighs each question through GetQuestionResponseCount, which
 * multiplies for loop-merge repeats and for Maxdiff or Conjoint sets, then turns the weighted
 * counts into a percentage and writes them into the outbound message metadata. UpdateText reads
 * the same user poll state to replace #tags# with fixed values, earlier answers or evaluated
 * expressions, then resolves {tags} first by demographic field and then by question name.
 * GetLanguageQuestion picks a question's language version with fallbacks.
 */
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GarmeRia.Quavivio.GpProcessor.Impl
{
    public partial class QuavivioProcessorActionExecuter : IQuavivioProcessorActionExecuter
    {
        /// <summary>
        /// Returns a percentage capped at 100 from count (weighted answers so far) over loi
        /// (answers so far plus the weight still ahead). Example with ten questions of weight 1 at
        /// Order 0 to 9, current question at Order 4 and three distinct answers: the remaining
        /// weight is 6 (Orders 4 to 9), loi is 3 + 6 = 9, and the result is about 33.3.
        /// </summary>
        double GetProgress(QuavivioSurveyContext context, OutboundQuaviVioMessage message)
        {
            var questionGroupQuestions = context.Questions;
            double count = 0;
            // Without a message carrying a question id, loi stays the plain question count and
            // count stays 0, so the result is 0.
            double loi = questionGroupQuestions.Count;
            if (message != null && message.PollQuestionInstanceId > 0)
            {
                var question = questionGroupQuestions.FirstOrDefault(x => x.PollQuestionInstanceId == message.PollQuestionInstanceId);

                // Responses still in the "Unmatched" or "Open" state are not counted as progress.
                var userResponses = context.UserPollState.ActiveResponses.Where(x => x.State != "Unmatched" && x.State != "Open").ToList();

                // ToDictionary throws if two questions share a PollQuestionInstanceId.
                Dictionary<long, int> questionResponseCounts = questionGroupQuestions.ToDictionary(qpi => qpi.PollQuestionInstanceId, qpi => GetQuestionResponseCount(context, qpi));

                // One response per question, name and loop is counted, so repeated answers to the
                // same question in the same loop add only once.
                count = userResponses.DistinctBy(r => $"{r.PollQuestionInstanceId}:{r.QuestionName}-{r.LoopId}").Count();
                // Sums the weights of the current question and every question ordered after it. If
                // the current question is not found in the list, every question's weight is
                // summed.
                var answeredGeneralQuestions = questionGroupQuestions.Where(q => question == null || !(q.Order < question.Order)).Select(q => questionResponseCounts[q.PollQuestionInstanceId]).Sum();
                // For a current question in a random or anchored group, order alone cannot say
                // what is left, so weights are added from the groups that have already been
                // touched.
                if (question?.QuestionGroup?.IsRandomQuestions == true || question?.QuestionGroup?.IsAnchored == true)
                {
                    var questionResponses = questionGroupQuestions.ToDictionary(q => q.PollQuestionInstanceId, q => q.QuestionGroup);
                    var questionGroups = questionGroupQuestions.GroupBy(pqi => pqi.QuestionGroup.Id).ToDictionary(g => g.Key, g => g.ToList());
                    Dictionary<long, int> answeredModules = new Dictionary<long, int>();
                    var processedQuestions = new HashSet<long>();
                    double processedResponses = 0;
                    foreach (var userResponse in userResponses)
                    {
                        // Responses to questions outside this context's question list are ignored.
                        if (questionResponses.ContainsKey(userResponse.PollQuestionInstanceId))
                        {
                            if (questionResponses[userResponse.PollQuestionInstanceId].Id == question.QuestionGroup.Id)
                            {
                                // Inside the current group, each answered question adds its full
                                // weight once, however many responses it has.
                                if (processedQuestions.Add(userResponse.PollQuestionInstanceId))
                                {
                                    var answeredQuestion = questionGroupQuestions.FirstOrDefault(q => q.PollQuestionInstanceId == userResponse.PollQuestionInstanceId);
                                    processedResponses += questionResponseCounts[answeredQuestion.PollQuestionInstanceId];
                                }
                                continue;
                            }

                            // Any other group with at least one answer adds the summed weight of
                            // all its questions once, as if fully done.
                            var qg = questionResponses[userResponse.PollQuestionInstanceId];
                            if (!answeredModules.ContainsKey(qg.Id))
                            {
                                answeredModules.Add(qg.Id, questionGroups[qg.Id].Select(q => questionResponseCounts[q.PollQuestionInstanceId]).Sum());
                            }
                        }
                    }
                    count += processedResponses;
                    count += answeredModules.Sum(answeredModule => answeredModule.Value);
                }

                // loi is rebuilt from what has been counted plus what lies ahead, so its value
                // differs from the raw question count.
                loi = count + answeredGeneralQuestions;
            }

            double result = Math.Min(((count / loi) * 100), 100);

            //Sets the loi AND Responsecount
            if (message != null)
            {
                // Metadata is created on demand, and the three keys are overwritten on every call,
                // so the latest progress figures win.
                message.Message.MetaData = message.Message.MetaData ?? new Dictionary<string, string>();
                message.Message.MetaData["LOI"] = loi.ToString();
                message.Message.MetaData["ResponseCount"] = count.ToString();
                message.Message.MetaData["PollState"] = context?.UserPollState?.State;
            }
            return result;
        }

        /// <summary>
        /// Returns how many answers a question is expected to produce: 1, multiplied by each
        /// applicable factor. A question in a loop-merge group, itself loop-merged and of Maxdiff
        /// type can compound all three.
        /// </summary>
        private int GetQuestionResponseCount(QuavivioSurveyContext context, QuestionModel question)
        {
            int count = 1;
            int additionalCount = 1;
            if (question != null)
            {
                // Only the first loop action of the group is used.
                if (question.QuestionGroup != null && question.QuestionGroup.IsLoopMerge == true && question.QuestionGroup.LoopActions.Any())
                {
                    //if at question group level and it has loopmerge actions, assume max will repeat
                    var loopMergeAction = question.QuestionGroup.LoopActions.FirstOrDefault();
                    // The loop count is the product of the field counts of every option, taking
                    // the option's own Fields when GetFieldsFromLoopActionOption yields none.
                    // Options of 3 and 2 fields give 6; with no options the seed keeps it at 1.
                    int loops = loopMergeAction.LoopActionOptions.Aggregate(1, (a, b) =>
                    {
                        int c = GetFieldsFromLoopActionOption(context, b).Count();
                        if (c == 0)
                        {
                            c = b.Fields.Count();
                        }
                        return a * c;
                    });

                    // A positive MaxLoops caps the count, so 6 loops with MaxLoops 4 give 4. A
                    // zero product falls back to 1.
                    int add = 1;
                    if (loopMergeAction.MaxLoops > 0)
                    {
                        add = Math.Min(loops, loopMergeAction.MaxLoops);
                    }
                    else if (loops > 0)
                    {
                        add = loops;
                    }
                    additionalCount *= Math.Max(1, add);
                }
                // The same rule is applied to the first language question's loop actions, and the
                // result multiplies with any group-level factor.
                if (question.IsLoopMerge)
                {
                    var languageQuestion = question.LanguageQuestions.FirstOrDefault();
                    if (languageQuestion != null && languageQuestion.LoopActions.Any())
                    {
                        //if at language question level and it has loopmerge actions, assume max will repeat
                        var loopMergeAction = languageQuestion.LoopActions.FirstOrDefault();
                        int loops = loopMergeAction.LoopActionOptions.Aggregate(1, (a, b) =>
                        {
                            int c = GetFieldsFromLoopActionOption(context, b).Count();
                            if (c == 0)
                            {
                                c = b.Fields.Count();
                            }
                            return a * c;
                        });

                        int add = 1;
                        if (loopMergeAction.MaxLoops > 0)
                        {
                            add = Math.Min(loops, loopMergeAction.MaxLoops);
                        }
                        else if (loops > 0)
                        {
                            add = loops;
                        }
                        additionalCount *= Math.Max(1, add);
                    }
                }

                if (question.QuestionType == "Maxdiff")
                {
                    // ElementAt(0) throws if the question has no language questions, unlike the
                    // FirstOrDefault used in the Conjoint branch.
                    var maxdiffAction = question.LanguageQuestions.ElementAt(0).MaxdiffActions?.FirstOrDefault();
                    if (maxdiffAction != null && maxdiffAction.Attributes != null)
                    {
                        int attributesCount = maxdiffAction.Attributes.Count;
                        int itemsPerSet = maxdiffAction.NoOfItemsPerSet;
                        // When there are no more attributes than items per set, the factor stays
                        // 1.
                        if (attributesCount > itemsPerSet)
                        {
                            // With EnsureNoUserContradiction, r is n·ln n, so 10 attributes give
                            // about 23.03. Otherwise it is the GetCombinationCount value for the
                            // set size.
                            double r = maxdiffAction.EnsureNoUserContradiction ? attributesCount * Math.Log(attributesCount) : attributesCount.GetCombinationCount(itemsPerSet);
                            // A positive NoOfSetsPerRespondent caps r, so 23.03 with 12 gives 12.
                            // The value is then rounded up and kept at least 1.
                            double nsets = maxdiffAction.NoOfSetsPerRespondent > 0 ? Math.Min(r, maxdiffAction.NoOfSetsPerRespondent) : r;
                            additionalCount *= Math.Max(1, (int)Math.Ceiling(nsets));
                        }
                    }
                }
                else if (question.QuestionType == "Conjoint")
                {
                    var conjointAction = question.LanguageQuestions.FirstOrDefault()?.ConjointActions?.FirstOrDefault();
                    if (conjointAction != null && conjointAction.Attributes != null && conjointAction.Attributes.Count > conjointAction.VersionsPerUser)
                    {
                        // For example, 6 attributes and 2 versions give 8 sets, and a SetsPerUser
                        // of 5 lowers that to 5.
                        int attributeVersions = conjointAction.Attributes.Count + conjointAction.VersionsPerUser;
                        int nsets = conjointAction.SetsPerUser > 0 ? Math.Min(attributeVersions, conjointAction.SetsPerUser) : attributeVersions;
                        additionalCount *= Math.Max(1, nsets);
                    }
                }
            }
            return count * additionalCount;
        }

        /// <summary>
        /// Replaces tags in three passes: #tags#, then {tags} by demographic field, then {tags} by
        /// question name. Each pass runs on the previous pass's output. A null message becomes an
        /// empty string.
        /// </summary>
        public string UpdateText(QuavivioSurveyContext context, string msg)
        {
            string checkedMessage = msg ?? "";

            #region Update Message Text with Configed #Tags#
            if (checkedMessage.Contains("#"))
            {
                // The close time is filled in only when DRLId is positive; otherwise #CLOSETIME#
                // becomes empty.
                var expireDate = context.UserPollState.DRLId > 0 ? context.UserPollState.ExpireDate : default(DateTime?);


                checkedMessage = checkedMessage.Replace("#UPSID#", context.UserPollState.Id)
                                               .Replace("#TOPUP#", context.GetPollTopupText())
                                               .Replace("#CLOSETIME#", expireDate?.ToString("HH:mm") ?? "");

                var demographics = GetAllUserDemographics(context.UserPollState.UserExistingDemographics, context.UserPollState.UserPollStateDemographics);
                checkedMessage = BuildDemographicQuestionText(checkedMessage, demographics);


                // A tag is a run between two # signs containing none of # " ' ; , . ~ ` = or
                // backslash.
                Regex regex = new Regex("#([^#\"\';,.~`=\\\\]+)#");
                // MatchCollection is built from the string as it was at this point, and later
                // replacements assign new strings without changing it.
                foreach (Match match in regex.Matches(checkedMessage))
                {
                    var tag = match.Value;
                    // Replace swaps every occurrence at once, so a tag that appears twice is
                    // already gone on its second match and is skipped.
                    if (checkedMessage.Contains(tag))
                    {
                        // Question names are compared after trimming # and spaces on both sides.
                        var answers = context.UserPollState.ActiveResponses.Where(r => r.QuestionName?.Trim('#', ' ') == tag.Trim('#', ' '));
                        if (answers.Any())
                        {
                            var loopId = context.UserPollState.QuestionLoop?.LoopId;
                            // If the user is in a loop and some answers belong to that loop, only
                            // those are used; otherwise answers from all loops are joined with ",
                            // ".
                            if (loopId != null && answers.Any(a => a.LoopId == loopId))
                            {
                                answers = answers.Where(a => a.LoopId == loopId);
                            }
                            checkedMessage = checkedMessage.Replace(tag, string.Join(", ", answers.Select(r =>
                            {
                                var answerText = r.AnswerText;
                                // For SMS or WhatsApp, each answer becomes its matched categories
                                // joined by "|", preferring OriginalCategory.
                                if (context.IsSMSOrWhatsApp())
                                {
                                    answerText = string.Join("|", r.Matches.Select(x => x.OriginalCategory ?? x.Category));
                                }
                                return answerText;

                            })));
                        }
                        else
                        {
                            // A tag with no matching answer is handed to PathProcessor as an
                            // expression, and its result replaces the tag.
                            checkedMessage = checkedMessage.Replace(tag, PathProcessor.EvaluateExpression(context, tag.Trim('#', ' ')));
                        }
                    }
                }

            }
            #endregion

            #region Update Message Text with Configed {^Fields}
            if (checkedMessage.Contains("{"))
            {
                Regex regex = new Regex("\\{([^\\}]+)\\}");
                foreach (Match match in regex.Matches(checkedMessage))
                {
                    var curlyTag = match.Value.TrimStart('{').TrimEnd('}');
                    // Matches only answered responses whose DemographicField equals the tag
                    // ignoring case and whose first match has a first matched value.
                    var field = context.UserPollState.ActiveResponses.FirstOrDefault(x => x.State == Answered_State && !string.IsNullOrEmpty(x.DemographicField) && x.DemographicField.Equals(curlyTag, StringComparison.OrdinalIgnoreCase) && x.Matches?[0].MatchedValues?[0]?.Value != null);
                    if (field != null)
                    {
                        checkedMessage = checkedMessage.Replace("{" + curlyTag + "}", field.Matches?[0].MatchedValues?[0]?.Value);
                    }
                    else
                    {
                        // An unresolved tag is left in the text, so the next pass can still fill
                        // it by question name.
                        this.Logger.Log("Missing an answer for ups {0}. curly tag '{1}'", LogSeverity.Warn, context.UserPollState.Id, curlyTag);
                    }
                }
            }

            #endregion

            #region Update Message Text with Configed {Fields}
            if (checkedMessage.Contains("{") && checkedMessage.Contains("}"))
            {
                Regex regex = new Regex("\\{([^\\}]+)\\}");
                foreach (Match match in regex.Matches(checkedMessage))
                {
                    var curlyTag = match.Value.Trim('{', '}');
                    // Takes the first answered response whose question name equals the tag
                    // ignoring case, and substitutes its AnswerText.
                    var field = context.UserPollState.ActiveResponses.FirstOrDefault(x => x.State == Answered_State && x.QuestionName != null && x.QuestionName.Equals(curlyTag, StringComparison.OrdinalIgnoreCase));
                    if (field != null)
                    {
                        var match1 = "{" + curlyTag + "}";
                        checkedMessage = checkedMessage.Replace(match1, field.AnswerText);
                    }
                    else
                    {
                        this.Logger.Log("Missing an answer for ups " + context.UserPollState.Id + ". curly tag " + curlyTag);
                    }
                }
            }
            #endregion

            return checkedMessage;
        }


        protected virtual LanguageQuestionModel GetLanguageQuestion(QuavivioSurveyContext context, QuestionModel question)
        {
            // Prefers the version in the user's language, then the poll's default language.
            LanguageQuestionModel languageQuestion = question?.LanguageQuestions?.FirstOrDefault(x => context.UserPollState.Language == x.Language);

            // Try fallback to poll default language
            if (languageQuestion == null)
            {
                languageQuestion = question?.LanguageQuestions?.FirstOrDefault(x => context.Poll.DefaultLanguage == x.Language);
            }

            // Any remaining version is used as a last resort. Null is returned only when the
            // question is null or has no language versions.
            if (languageQuestion == null && question != null && question.LanguageQuestions != null)
            {
                languageQuestion = question.LanguageQuestions.FirstOrDefault();
            }

            return languageQuestion;
        }

    }
}
