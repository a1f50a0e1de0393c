using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class ResponseCouchdb : Response
    {
        /// <summary>
        /// The Id of the couch response that last created or updated the document
        /// </summary>
        public string Id { get; set; }
    }
}
