/*
 * Holds the key string for the CATI mobile number value.
 */
namespace CATI.Core
{
    public static class ServerConstants
    {
        public static string KEY_MOBILE_NUMBER = "CATI_MobileNumber";        
    }
}
