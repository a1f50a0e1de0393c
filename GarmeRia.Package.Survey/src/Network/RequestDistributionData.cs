using GarmeRia.Network.Common.Models;
namespace GarmeRia.Package.Survey.Network
{
    /// <summary>
    /// Reads answer counts for the named questions of one poll. Results may be served from a cache
    /// for 5000 ms.
    /// </summary>
    public class RequestDistributionData : Request<ResponseDistributionData>
    {
        public const RequestType TYPE = RequestType.DataRead;

        public const string PATH = "api/quavivio/answerdistribution";

        /// <summary>
        /// Constructor for the data
        /// </summary>
        /// <param name="pollId">Id for the poll we want the distribution from</param>
        /// <param name="questionNames">Name for the questions we want to get the distribution for</param>
        public RequestDistributionData(long pollId, string[] questionNames) : base(TYPE,
                                                                                            PATH,
                                                                                    cacheDurationInMs: 5 * 1000)
        {
            this.AddParameter("pollId", pollId);
            // The whole array is passed as a single parameter value.
            this.AddParameter("questionNames", questionNames);
        }
    }
}
