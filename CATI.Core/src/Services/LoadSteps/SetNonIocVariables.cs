/*
 * Loading step that points the UI common font helper at the www/fonts folder. Errors are only
 * logged, and the step always reports success.
 */
using CATI.Core.UI.Components;
using GarmeRia.Core;
using GarmeRia.UI.Common.Resources.Fonts;
using System;
using System.Threading.Tasks;

namespace CATI.Core.Services.LoadSteps
{
    public class SetNonIocVariables : LoadStep
    {

        public SetNonIocVariables(CatiApp app) : base(app) { }

        public override async Task<bool> LoadAsync()
        {
            try
            {
                // Awaits an already completed task, so the step runs synchronously while keeping
                // the async signature.
                await Task.Delay(0);

                Font.SetNestedPath("www/fonts");
            }
            catch (Exception e) { Log.Error("Error during loading step SetNonIocVariables", e); }

            return true;
        }

        public override string GetMessage()
        {
            var msg = QuickTranslate.LoadingStarted;
            if (CatiApp.Config.Debug)
            {
                msg += " (SetNonIocVariables)";
            }
            return msg;
        }

    }
}
