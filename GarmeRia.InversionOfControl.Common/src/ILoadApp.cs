namespace GarmeRia.InversionOfControl.Common
{
    /// <summary>
    /// The app's own loader: besides its libraries it registers its packages and its UI.
    /// </summary>
    public interface ILoadApp : ILoad
    {
        /// <summary>Registers the packages the app uses.</summary>
        void LoadPackages(IInversionOfControl ioc);

        /// <summary>Registers the app's pages and views.</summary>
        void LoadUi(IInversionOfControl ioc);
    }
}
