/*
 * Data holder for a country's name, short name and dialling code. BuildPhoneNumber reads only
 * CountryCode.
 */
namespace GarmeRia.Core.Models
{
    /// <summary>
    /// Country code information.
    /// </summary>
    public class CountryCodeInfo
    {
        public string Name { get; set; }

        public string CountryCode { get; set; }

        public string ShortName { get; set; }
    }
}
