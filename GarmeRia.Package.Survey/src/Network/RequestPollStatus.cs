/*
 * Requests server states for a set of polls by repeating a surveyIds query parameter once per id
 * and appending that query to the base Path.
 */
using System;
using System.Linq;
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class RequestPollStatus : Request<ResponsePollStatus>
    {
        public const RequestType TYPE = RequestType.DataRead;

        public const string PATH = "api/quavivio/surveystates";

        private string _surveyIds;

        public RequestPollStatus(string[] pollIds) :
        base(TYPE, PATH)
        {
            // Null or empty input is rejected, so at least one surveyIds pair is always built.
            if (pollIds == null)
            {
                throw new ArgumentNullException(nameof(pollIds));
            }

            if (pollIds.Count() == 0)
            {
                throw new ArgumentException("pollIds needs to have at least 1 item");
            }

            // For ["12", "34"] this builds "surveyIds=12&surveyIds=34", and Path returns base.Path
            // + "?surveyIds=12&surveyIds=34".
            foreach (var item in pollIds)
            {
                if (_surveyIds == null)
                {
                    _surveyIds = "surveyIds=" + item;
                }
                else
                {
                    _surveyIds = _surveyIds + "&surveyIds=" + item;
                }
            }
        }

        public override string Path
        {
            get { return base.Path + "?" + _surveyIds; }
        }
    }
}
