namespace GarmeRia.Device.Model
{
    /// <summary>
    /// The device as the interview controller names it (<c>using Device = GarmeRia.Device.Model.Device</c>),
    /// so that its <c>Device</c> means this type rather than the <c>GarmeRia.Device</c> namespace.
    /// </summary>
    public static class Device
    {
    }
}
