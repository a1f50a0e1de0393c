namespace GarmeRia.Network.Common.Models
{
    /// <summary>
    /// How urgently the server asks the app to update, as sent in the version check.
    /// </summary>
    public enum UpdateType
    {
        None = 0,
        Optional = 1,
        Forced = 2,
        Critical = 3
    }
}
