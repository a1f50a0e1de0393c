/*
 * Builds a QuaviVioSample from a sample response and a poll ID. The response's data list and
 * metadata are assigned directly, not copied, and the new instance gets its own GUID.
 */
using GarmeRia.Package.Survey.Network;

namespace CATI.Core.Models
{
    public static class QuaviVioSampleExtensions
    {
        public static QuaviVioSample CreateQuaviVioSample(this ResponseQuaviVioSample res, long pollId)
        {
            return new QuaviVioSample()
            {
                PollId = pollId,
                SampleData = res.SampleData,
                Metadata = res.Metadata
            };
        }
    }
}
