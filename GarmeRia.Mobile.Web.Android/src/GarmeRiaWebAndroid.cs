using Xamarin.Forms.Platform.Android;

namespace GarmeRia.Mobile.Web.Android
{
    /// <summary>
    /// Start-up hook of the web library's Android part, called by the app's activity before Forms
    /// starts.
    /// </summary>
    public static class GarmeRiaWebAndroid
    {
        /// <summary>
        /// Loads the library with the activity; the web views need nothing more set up here.
        /// </summary>
        public static void Init(FormsAppCompatActivity activity)
        {
        }
    }
}
