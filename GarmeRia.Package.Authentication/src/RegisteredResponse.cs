/*
 * Result of a registration check: its outcome plus the carrier's id and name.
 */
using Newtonsoft.Json;

namespace GarmeRia.Package.Authentication
{
    public class RegisteredResponse
    {
        public IsRegisteredResponse IsRegisteredResponse { get; set; }
        
        public int CarrierId { get; set; }
        
        public string CarrierName { get; set; }
    }
}
