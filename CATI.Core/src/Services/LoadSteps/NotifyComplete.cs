/*
 * Final load step that tells each ILoad item, and then the ILoadApp, that loading has finished,
 * passing each the container. Items are notified in array order before the app. The first
 * exception stops the remaining notifications and is logged, and the step then reports failure,
 * unlike the download steps, which return true on error.
 */
using System;
using System.Threading.Tasks;
using GarmeRia.Core;
using GarmeRia.InversionOfControl.Common;
using CATI.Core.UI.Components;

namespace CATI.Core.Services.LoadSteps
{
    public class NotifyComplete : LoadStep
    {
        private readonly IInversionOfControl _ioc;
        private readonly ILoadApp _loadApp;
        private readonly ILoad[] _loadItems;

        public NotifyComplete(CatiApp app, IInversionOfControl ioc, ILoadApp loadApp, ILoad[] loadItems) : base(app)
        {
            _ioc = ioc ?? throw new ArgumentNullException(nameof(ioc));
            _loadApp = loadApp ?? throw new ArgumentNullException(nameof(loadApp));
            // Unlike the other arguments, loadItems may be null; LoadAsync then notifies only the
            // app.
            _loadItems = loadItems;
        }

        public override Task<bool> LoadAsync()
        {
            try
            {
                if (_loadItems != null)
                {
                    foreach (var loadItem in _loadItems)
                    {
                        loadItem.LoadComplete(_ioc);
                    }
                }

                // The app is notified last, after every item has been notified, and only if none
                // of them threw.
                _loadApp.LoadComplete(_ioc);
            }
            catch (Exception e)
            {
                Log.Error("Error during loading step NotifyComplete", e);
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        public override string GetMessage()
        {
            var msg = QuickTranslate.LoadingFinished;
            if (CatiApp.Config.Debug)
            {
                msg = msg + " (NotifyComplete)";
            }

            return msg;
        }
    }
}
