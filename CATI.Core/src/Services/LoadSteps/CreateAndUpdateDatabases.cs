/*
 * Loading step that updates the app's databases in order: first the AppDatabase taken from the
 * app's container, then the survey package databases, then a RecoveryDatabase that is created and
 * updated. A stage that returns false skips the later stages and makes LoadAsync return false. Any
 * exception is logged and rethrown wrapped, so a failure shows up either as false or as an
 * exception.
 */
using CATI.Core.UI.Components;
using GarmeRia.Core;
using GarmeRia.Package.Survey;
using CATI.Core.Storage;
using GarmeRia.Package.Translator;
using System;
using System.Threading.Tasks;

namespace CATI.Core.Services.LoadSteps
{
    public class CreateAndUpdateDatabases : LoadStep
    {

        private readonly CatiApp _catiApp;

        public CreateAndUpdateDatabases(CatiApp app) : base(app)
        {
            // A null app throws here at construction, not on the first LoadAsync.
            _catiApp = app ?? throw new ArgumentNullException(nameof(app));
        }

        public override async Task<bool> LoadAsync()
        {
            var success = true;

            try
            {
                var appDb = (AppDatabase)_catiApp.Ioc.TryGet(typeof(AppDatabase));
                // success starts as true, so this check always passes; it keeps every stage gated
                // the same way.
                if (success)
                {
                    success = await appDb.UpdateDatabaseAsync();
                }
                if (success)
                {
                    success = await GarmeRia.Package.Survey.UpdateDatabases.DoUpdateAsync();
                }
            }
            catch (Exception ex)
            {
                success = false;
                Log.Error("Error during loading step CreateAndUpdateDatabases and GarmeRia.Package.Survey.UpdateDatabases.DoUpdateAsync()", ex);
                throw new Exception("Error during loading step CreateAndUpdateDatabases and GarmeRia.Package.Survey.UpdateDatabases.DoUpdateAsync()", ex);
            }

            if (success)
            {
                try
                {
                    // Built directly from the container rather than fetched from it, and created
                    // before it is updated.
                    var recoveryDb = new RecoveryDatabase(_catiApp.Ioc);
                    await recoveryDb.CreateDatabaseAsync();
                    await recoveryDb.UpdateDatabaseAsync();
                }
                catch (Exception ex)
                {
                    success = false;
                    Log.Error("Error during loading step CreateAndUpdateDatabases and RecoveryDatabase", ex);
                    throw new Exception("Error during loading step CreateAndUpdateDatabases and RecoveryDatabase", ex);
                }
            }

            return success;
        }

        public override string GetFailureTranslation()
        {
            // English fallback used when the loading.failed_load_db key has no translation.
            var msg = @"There was an error updating a database in the application. Please contact your manager for support.";
            msg = Translate.GetTranslation("loading.failed_load_db", msg);
            return msg;
        }

        public override string GetMessage()
        {
            var msg = QuickTranslate.LoadingStarted;
            // With Config.Debug on, the step name is appended so loading messages can be told
            // apart.
            if (CatiApp.Config.Debug)
            {
                msg += " (CreateAndUpdateDatabases)";
            }
            return msg;
        }
    }
}
