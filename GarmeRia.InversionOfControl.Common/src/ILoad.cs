namespace GarmeRia.InversionOfControl.Common
{
    /// <summary>
    /// A part of the app (e.g. the platform head) that registers its services at start-up.
    /// </summary>
    public interface ILoad
    {
        /// <summary>Registers the part's services, before the container is built.</summary>
        void RegisterLibraries(IInversionOfControl ioc);

        /// <summary>Called once the app has finished loading.</summary>
        void LoadComplete(IInversionOfControl ioc);
    }
}
