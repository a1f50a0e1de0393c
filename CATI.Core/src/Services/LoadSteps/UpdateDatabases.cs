/*
 * Load step that runs the survey package's database schema updates. It logs any failure but still
 * reports success, so loading continues. In debug builds its message is suffixed with the step
 * name.
 */
using CATI.Core.UI.Components;
using System;
using System.Threading.Tasks;

namespace CATI.Core.Services.LoadSteps
{
    /// <summary>
    /// All schema updates to be carried out on the local SQLite database
    /// </summary>
    public class UpdateDatabases : LoadStep
    {
        public UpdateDatabases(CatiApp app) : base(app) { }

        public override async Task<bool> LoadAsync()
        {
            try
            {
                await GarmeRia.Package.Survey.UpdateDatabases.DoUpdateAsync();
            }
            catch (Exception ex)
            {
                GarmeRia.Core.Log.Error("Error during loading step UpdateDatabases", ex);
            }

            // True is returned even after an error, so a failed update never halts loading.
            return true;
        }

        public override string GetMessage()
        {
            string message = QuickTranslate.LoadingStarted;

            if (CatiApp.Config.Debug)
            {
                message += " (UpdateDatabases)";
            }

            return message;
        }
    }
}
