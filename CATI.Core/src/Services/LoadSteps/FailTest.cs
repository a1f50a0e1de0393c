/*
 * Load step that always fails: LoadAsync logs an error and returns false, and GetMessage and
 * GetFailureTranslation return fixed, untranslated text.
 */
using System.Threading.Tasks;
using GarmeRia.Core;
using CATI.Core.UI.Components;
using CATI.Core.Storage;

namespace CATI.Core.Services.LoadSteps
{
    public class FailTest : LoadStep
    {
        public FailTest(CatiApp app) : base(app)
        {
        }

        public override Task<bool> LoadAsync()
        {
            Log.Error($"+++ The loading process will fail because FailTest was executed +++");
            return Task.FromResult(false);
        }

        public override string GetMessage()
        {
            return $"FailTest";
        }

        /// <summary>
        /// A plain English string, not routed through QuickTranslate like the other steps'
        /// messages.
        /// </summary>
        public override string GetFailureTranslation()
        {
            return "FailTest was executed and the load process has stopped.";
        }
    }
}
