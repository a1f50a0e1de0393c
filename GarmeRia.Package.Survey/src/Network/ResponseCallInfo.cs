/*
 * Holds the reply to a call-info upload: a numeric code, a message and a list of MetaData entries,
 * each a name, type and value string.
 */
using System.Collections.Generic;
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class ResponseCallInfo : Response
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public IList<MetaData> MetaData { get; set; }
    }

    public class MetaData
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
