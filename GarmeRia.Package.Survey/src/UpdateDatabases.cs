using System.Threading.Tasks;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Storage;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Impl;
using GarmeRia.UI.PagesWithSubviews.Services;

namespace GarmeRia.Package.Survey
{
    /// <summary>
    /// Registers the survey package's services and creates or updates its database.
    /// </summary>
    public static class UpdateDatabases
    {
        private static IInversionOfControl _ioc;

        /// <summary>
        /// Registers the survey package's services in the container (kept for DoUpdateAsync).
        /// </summary>
        public static void RegisterPackageLibraries(IInversionOfControl ioc)
        {
            _ioc = ioc;
            ioc.RegisterInterface<IQuavivioProcessorActionExecuter, QuavivioProcessorActionExecuter>();
            ioc.RegisterType<SurveyDatabase>();
            ioc.RegisterType<SurveyCacher>();
            ioc.RegisterType<SurveyProcessor>();
            ioc.RegisterType<SurveySyncController>();
            ioc.RegisterType<Subviews.SurveyViewFactory>();
        }

        /// <summary>
        /// Registers the survey package's views with the host's view factory. The package has no
        /// views of its own (the host app's pages show surveys), so nothing is added.
        /// </summary>
        public static void RegisterPackageViews(IViewFactory viewFactory)
        {
        }

        /// <summary>
        /// Creates the survey database's missing tables. True when done.
        /// </summary>
        public static async Task<bool> DoUpdateAsync()
        {
            await _ioc.Get<SurveyDatabase>().CreateTablesAsync();
            return true;
        }
    }
}
