namespace GarmeRia.UI.Android
{
    /// <summary>
    /// Start-up hook of the UI library's Android part, called by the app's activity before Forms
    /// starts.
    /// </summary>
    public static class GarmeRiaUiAndroid
    {
        /// <summary>
        /// Loads the library; its controls need nothing more set up here.
        /// </summary>
        public static void Init()
        {
        }
    }
}
