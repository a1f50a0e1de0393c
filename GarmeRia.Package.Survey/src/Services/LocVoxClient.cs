using GarmeRia.Quavivio.GpProcessor.Common.Client;
using Newtonsoft.Json;

namespace GarmeRia.Package.Survey.Services
{
    /// <summary>
    /// Reads what LocVox hands over on a visit.
    /// </summary>
    public class LocVoxClient
    {
        /// <summary>
        /// The respondent's address from bfl (the address LocVox sends, as JSON), for the respondent
        /// uid and the interviewer's role; the error when bfl holds none.
        /// </summary>
        public LocVoxAddressResult ReceiverMobileAddressInfo(string bfl, string uid, long surveyUserRoleId)
        {
            try
            {
                var info = string.IsNullOrEmpty(bfl) ? null : JsonConvert.DeserializeObject<MobileAddressInfo>(bfl);
                if (string.IsNullOrEmpty(info?.Address))
                {
                    return new LocVoxAddressResult { ErrorMessage = "LocVox sent no address" };
                }
                info.Uid = uid;
                info.SurveyUserRoleId = surveyUserRoleId;
                return new LocVoxAddressResult { MobileAddressInfo = info };
            }
            catch (JsonException ex)
            {
                return new LocVoxAddressResult { ErrorMessage = ex.Message };
            }
        }
    }
}
