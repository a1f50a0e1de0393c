/*
 * Parses the app-services reply itself: ParseResponse stores the HTTP code and deserialises the
 * body, a JSON array, into a list of ServiceSupport records. List starts as an empty list, so it
 * is not null before parsing.
 */
using System.Collections.Generic;
using GarmeRia.NewtonSoft;
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Authentication.Network
{
    public class ResponseSupportServices : ResponseSelfParse
    {
        public IList<ServiceSupport> List { get; private set; } = new List<ServiceSupport>();
        
        /// <summary>
        /// Returns true for any HTTP code, so an error status is visible only through HttpCode.
        /// </summary>
        public override bool ParseResponse(int httpCode, string body)
        {
            HttpCode = httpCode;
            List = JsonSerializer.Deserialize<IList<ServiceSupport>>(body);
            return true;
        }
    }
}

namespace GarmeRia.Package.Authentication
{
    /// <summary>
    /// One entry of the services list.
    /// </summary>
    public class ServiceSupport
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string route { get; set; }
        public string iconPath { get; set; }
        public string localization { get; set; }
        public bool display_on_survey_list { get; set; }
        public IList<string> countries { get; set; }
        public IList<string> required_skills { get; set; }
        public IList<string> task_type_filter { get; set; }
    }
}
