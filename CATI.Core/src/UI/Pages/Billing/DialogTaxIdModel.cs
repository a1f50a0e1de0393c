/*
 * Runs a tax ID dialog that switches ActiveView between an entry view (DialogTaxIdEnter) and a
 * verify view (DialogTaxIdVerify), both bound to this model. The constructor picks the starting
 * view: entry when the enumerator service has no tax ID, otherwise verify with TaxId filled in.
 * UpdateCommand goes back to entry. SaveTaxIdCommand rejects an empty TaxId by raising TaxIdError,
 * and otherwise moves to verify. Each view builder refreshes its translated texts and IsEditView
 * before creating its view.
 */
using System.Collections.Generic;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common;
using Xamarin.Forms;
using CATI.Core.Services;
using CATI.Core.UI.Pages.Shared;

namespace CATI.Core.UI.Pages.Billing
{
    public class DialogTaxIdModel: CatiViewModelBase
    {
        /// <summary>
        /// Placeholder map passed as the third argument to GetTranslation; both view builders read
        /// it, so it must exist before either runs.
        /// </summary>
        private readonly Dictionary<string, string> _replacements;

        private string _taxId;
        /// <summary>
        /// True after a save attempt with a null or empty TaxId, cleared by the next successful
        /// save.
        /// </summary>
        private bool _taxIdError;
        /// <summary>
        /// Whichever view the last builder call returned; swapping it is how the dialog changes
        /// screens.
        /// </summary>
        private View _activeView;
        private Command _cancelCommand;
        private Command _continueCommand;
        /// <summary>
        /// True after CreateEditView and false after CreateVerifyView, so bound controls can tell
        /// which screen is active.
        /// </summary>
        private bool _isEditView;
        private bool _isUpdated;
        private string _enterTaxId_Msg1;
        private string _enterTaxId_Msg2;
        private string _enterTaxId_Msg3;
        private string _enterTaxId_warning;

        private readonly EnumeratorService _enumService;

        public string TaxId
        {
            get => _taxId;
            set => SetProperty(ref _taxId, value);
        }

        public bool TaxIdError
        {
            get => _taxIdError;
            set => SetProperty(ref _taxIdError, value);
        }

        public View ActiveView
        {
            get => _activeView;
            set => SetProperty(ref _activeView, value);
        }

        public Command CancelCommand
        {
            get => _cancelCommand;
            set => SetProperty(ref _cancelCommand, value);
        }

        public Command ContinueCommand
        {
            get => _continueCommand;
            set => SetProperty(ref _continueCommand, value);
        }

        public Command UpdateCommand { get; }

        public Command SaveTaxIdCommand { get; }

        public bool IsEditView
        {
            get => _isEditView;
            private set => SetProperty(ref _isEditView, value);
        }

        public bool IsUpdated
        {
            get => _isUpdated;
            private set => SetProperty(ref _isUpdated, value);
        }

        public string EnterTaxId_Msg1
        {
            get => _enterTaxId_Msg1;
            set => SetProperty(ref _enterTaxId_Msg1, value);
        }

        public string EnterTaxId_Msg2
        {
            get => _enterTaxId_Msg2;
            set => SetProperty(ref _enterTaxId_Msg2, value);
        }

        public string EnterTaxId_Msg3
        {
            get => _enterTaxId_Msg3;
            set => SetProperty(ref _enterTaxId_Msg3, value);
        }

        public string EnterTaxId_Warning
        {
            get => _enterTaxId_warning;
            set => SetProperty(ref _enterTaxId_warning, value);
        }

        public DialogTaxIdModel(EnumeratorService enumService)
        {
            _enumService = enumService;

            // Built before the view selection below, because CreateEditView and CreateVerifyView
            // need it during construction.
            _replacements = new Dictionary<string, string>
            {
                {"AMOUNT", "#amount#"},
                {"TAX", "#tax#"},
                {"TAX_AUTH", "#tax_authority#"}	
            };

            // Each press builds a fresh entry view, while TaxId keeps its current value.
            UpdateCommand = new Command(() =>
            {
                ActiveView = CreateEditView();
            });

            SaveTaxIdCommand = new Command(() =>
            {
                SaveTaxIdAction();
            });

            // A null service, a null EnumeratorInfo or a null or empty TaxId all start in the
            // entry view, for example a stored TaxId of "" gives the entry view.
            if (string.IsNullOrEmpty(_enumService?.EnumeratorInfo?.TaxId))
            {
                ActiveView = CreateEditView();
            }
            else
            {
                // Set before the verify view is created so its bindings show the stored ID
                // straight away.
                TaxId = _enumService.EnumeratorInfo.TaxId;
                ActiveView = CreateVerifyView();
            }
        }

        private void SaveTaxIdAction()
        {
            //Check for empty value
            if (string.IsNullOrEmpty(TaxId))
            {
                // Returning here leaves ActiveView unchanged, so the user stays on the entry view
                // with the error shown.
                TaxIdError = true;
                return;
            }

            TaxIdError = false;
            // No step here stores TaxId outside this model; a successful save only switches to the
            // verify screen.
            ActiveView = CreateVerifyView();
        }

        private View CreateVerifyView()
        {
            // Only Msg3 and the warning are refreshed here, so Msg1 and Msg2 keep the values from
            // the last entry view, or stay null if the dialog opened in verify mode.
            EnterTaxId_Msg3 = Translate.GetTranslation("earnings.enter_tax_id_msg3", "For QuaviVio to be able to submit the applicable tax amount to your local tax authority, #TAX_AUTH#, we require your Tax ID.", _replacements);
            EnterTaxId_Warning = Translate.GetTranslation("enter_tax_id_warning", "If you provide QuaviVio with the incorrect Tax ID, this will be flagged by the local tax authoritv and we will have to put all future transfers on hold until the Tax ID has been corrected - not only with yourself but also with the local tax authority.");

            IsEditView = false;

            // A new view is made on each call and bound to this model, so it reads the properties
            // set just above.
            var dialogView = new DialogTaxIdVerify
            {
                BindingContext = this
            };

            return dialogView;
        }

        private View CreateEditView()
        {
            // Msg2 and Msg3 have the same default text but use different translation keys, so
            // translations can differ.
            EnterTaxId_Msg1 = Translate.GetTranslation("earnings.enter_tax_id_msg1", "QuaviVio is required by law to deduct #AMOUNT# of your earnings due to #TAX# tax.", _replacements);
            EnterTaxId_Msg2 = Translate.GetTranslation("earnings.enter_tax_id_msg2", "For QuaviVio to be able to submit the applicable tax amount to your local tax authority, #TAX_AUTH#, we require your Tax ID.", _replacements);
            EnterTaxId_Msg3 = Translate.GetTranslation("earnings.enter_tax_id_msg3", "For QuaviVio to be able to submit the applicable tax amount to your local tax authority, #TAX_AUTH#, we require your Tax ID.", _replacements);

            IsEditView = true;

            var dialogView = new DialogTaxIdEnter
            {
                BindingContext = this
            };

            return dialogView;
        }
    }
}
