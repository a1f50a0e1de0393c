/*
 * Base class for one step of app loading. It keeps the Application it was created with and shows a
 * generic loading message, which in debug builds also names the concrete step type. By default it
 * gives no failure text. Subclasses provide LoadAsync, which returns true on success.
 */
using CATI.Core.UI.Components;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CATI.Core.Services
{
    public abstract class LoadStep : ILoadStep
    {
        public Application App { get; }
        public LoadStep(Application app)
        {
            App = app;
        }

        public virtual string GetMessage()
        {
            string message = QuickTranslate.LoadingStarted;
            if (CatiApp.Config.Debug)
            {
                message = $"{message} ({GetType().Name})";
            }

            return message;
        }

        public virtual string GetFailureTranslation()
        {
            return null;
        }

        public abstract Task<bool> LoadAsync();
    }
}
