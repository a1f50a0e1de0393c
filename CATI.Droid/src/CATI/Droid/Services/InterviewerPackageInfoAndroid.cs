/*
 * Supplies Android store details for the interviewer app: the store id and the Google Play page
 * link are both built from the base class's AppData value, while QuaviVioLink points to a fixed
 * Play listing.
 */
using CATI.Core.Services;
using GarmeRia.Device.Services;
using GarmeRia.KeyValueStorage.Common;

namespace CATI.Droid.Services
{
    public class InterviewerPackageInfoAndroid : InterviewerPackageInfoBase
    {
        public InterviewerPackageInfoAndroid(IKeyValueStorage keyValueStorage) : base(keyValueStorage)
        {
        }

        public override string StoreId => AppData;

        public override string StoreLink => $"https://play.google.com/store/apps/details?id={AppData}";

        public override string QuaviVioLink =>
            "https://play.google.com/store/apps/details?id=com.garmeria.quavivio";
    }
}
