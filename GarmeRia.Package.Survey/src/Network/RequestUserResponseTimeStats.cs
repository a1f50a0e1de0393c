/*
 * Sends a GET to api/enumerator/userresponsestats with the task type as the taskType parameter;
 * ResponseUserResponseTimeStats parses the reply.
 */
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class RequestUserResponseTimeStats : Request<ResponseUserResponseTimeStats>
    {
		public const RequestType TYPE = RequestType.Get;

		public const string PATH = "api/enumerator/userresponsestats";

		public const string KEY_TASK_TYPE = "taskType";

        public RequestUserResponseTimeStats(string taskType) : base(TYPE, PATH)
		{
            AddParameter(KEY_TASK_TYPE, taskType);
		}
	}

}
