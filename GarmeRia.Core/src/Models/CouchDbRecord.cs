/*
 * Holds a record's identifier and revision strings under the underscore-prefixed names _id and
 * _rev.
 */
namespace GarmeRia.Core.Models
{
    public class CouchDbRecord
    {
        public string _id { get; set; }
        public string _rev { get; set; }
    }
}
