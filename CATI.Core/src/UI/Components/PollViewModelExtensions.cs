/*
 * Builds view models for a callback list by loading each poll id from the SurveyCacher in input
 * order. A poll that comes back null or throws is skipped, so the result can be shorter than the
 * input.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CATI.Core.Models;
using GarmeRia.Core;
using GarmeRia.Package.Survey.Services;

namespace CATI.Core.UI.Components
{
    public static class PollViewModelExtensions
    {
        public static async Task<IList<PollViewModel>> CreatePollViewModelListAsync(this IList<ReConnectPollIdAndCount> callbackPolls, SurveyCacher surveyCacher)
        {
            var polls = new List<PollViewModel>();
            foreach (var pollCount in callbackPolls)
            {
                try 
                {
                    // Loads are awaited one at a time, so the total time grows with the number of
                    // ids.
                    var poll = await surveyCacher.GetPollAsync(pollCount.PollId);
                    if (poll != null)
                    {
                        polls.Add(new PollViewModel
                        {
                            Poll = poll,
                            PollId = pollCount.PollId,
                            PollName = poll.Title,
                            Count = pollCount.Count
                        });
                    }	
                }        
                catch (Exception e)
                {
                    // The failure is logged and the loop moves on to the next id instead of ending
                    // the whole list.
                    Log.Error($"Error occurred while building up call back list. Poll ID {pollCount.PollId} could not  be loaded", e);
                }
            }

            return polls;
        }
    }
}
