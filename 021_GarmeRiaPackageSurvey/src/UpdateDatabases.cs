using System.Threading.Tasks;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Storage;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Impl;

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
        /// Creates the survey database's missing tables. True when done.
        /// </summary>
        public static async Task<bool> DoUpdateAsync()
        {
            await _ioc.Get<SurveyDatabase>().CreateTablesAsync();
            return true;
        }
    }
}
