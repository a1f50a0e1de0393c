/*
 * Runs a loading step that resolves RecoveryService from the container, so that service must be
 * resolvable when the step runs. Unless Utf32PollDataDeleted reports the data already gone, it
 * calls DeleteUtf32UserPollData. It then flags the emergency backup as done in the shared config
 * and always reports success.
 */
using System;
using System.Threading.Tasks;
using CATI.Core.UI.Components;

namespace CATI.Core.Services.LoadSteps
{
#pragma warning disable CS8618
#pragma warning disable CS8625
    public class CleanUpData : LoadStep
    {
        private readonly CatiApp _app;
        private readonly GarmeRia.InversionOfControl.Common.IInversionOfControl _ioc;

        public CleanUpData(
            CatiApp app,
            GarmeRia.InversionOfControl.Common.IInversionOfControl ioc) : base(app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _ioc = ioc ?? throw new ArgumentNullException(nameof(ioc));
        }

        public override Task<bool> LoadAsync()
        {
            var recovery = _ioc.Get<RecoveryService>();

            if (!recovery.Utf32PollDataDeleted())
            {
                recovery.DeleteUtf32UserPollData();
            }
            
            // This is set whether or not a delete ran, so it also holds on runs where the data was
            // already gone.
            CatiApp.Config.EmergencyBackupDone = true;
            return Task.FromResult(true);
        }
        
        public override string GetMessage()
        {
            // The message reuses the app-data loading text.
            var message = UI.Components.QuickTranslate.LoadingAppData;
            if (CatiApp.Config.Debug)
            {
                message += $" (CleanUpData)";
            }

            return message;
        }
    }
#pragma warning restore CS8618
#pragma warning restore CS8625
}
