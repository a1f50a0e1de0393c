/*
 * A view model for a page that holds four settable values: an error flag, a flag for showing that
 * error, a message string and a masking flag. Each setter passes the new value and a reference to
 * its backing field to the base class's SetProperty, so the fields change only through that call.
 * The constructor hands all services to the base constructor and also keeps them in its own
 * read-only fields.
 */
using CATI.Core.Services;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    public class UiTestViewModel : CatiBodyViewModelBase
    {
        private readonly IMessagingService _msgService;
        private readonly EnumeratorService _enumeratorService;
        private readonly NetworkService _networkService;
        private readonly SurveySyncController _surveySyncController;

        private bool _hasError;
        public bool HasError
        {
            get
            {
                return _hasError;
            }
            set
            {
                SetProperty(ref _hasError, value);
            }
        }

        private bool _showErrorOn;
        public bool ShowErrorOn
        {
            get
            {
                return _showErrorOn;
            }
            set
            {
                SetProperty(ref _showErrorOn, value);
            }
        }

        private string _message;
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                SetProperty(ref _message, value);
            }
        }

        private bool _isMasked;
        public bool IsMasked
        {
            get
            {
                return _isMasked;
            }
            set
            {
                SetProperty(ref _isMasked, value);
            }
        }

        /// <summary>
        /// The same service instances go to the base class and to the fields here, so both share
        /// them. This constructor does not check any argument for null.
        /// </summary>
        public UiTestViewModel(Info info, IMessagingService msgService,
                              EnumeratorService enumeratorService,
                              NetworkService networkService,
                              SurveySyncController surveySyncController): base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            _msgService = msgService;
            _enumeratorService = enumeratorService;
            _networkService = networkService;
            _surveySyncController = surveySyncController;
        }
    }
}
