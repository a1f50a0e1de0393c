/*
 * A paged PollUserPoll response that adds nothing, typed for RequestPollUserPollsLastSurveys.
 */
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.Survey.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class ResponseLastSurveys : ResponsePaged<PollUserPoll>
    {
    }
}
