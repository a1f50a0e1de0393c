/*
 * Lets the user pick an app language from the translator's supported list and apply it. Init runs
 * on every OnAppearing. It sorts the languages by full name, finds the culture that is currently
 * loaded, and stores that index as both the selection and the baseline. OnPropertyHasChanged
 * compares the selection with the baseline to turn CanUpdate on or off. The StartUpdate command
 * applies the chosen culture, clears stored quick translations and refreshes FlowDirection. It
 * then moves the baseline to the new index and reloads the page body with a new view bound to this
 * same view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    public abstract class ChangeLanguageViewModelBase : CatiBodyViewModelBase, IChangeLanguageViewModel
    {
        #region Backing Variables

        /// <summary>
        /// Index into AppLanguages. It is -1 when the loaded culture is not in the list, because
        /// FindIndex returns -1 when nothing matches.
        /// </summary>
        private int _selectedLanguageIndex;
        private ObservableCollection<Language> _appLanguages;
        private bool _canUpdate;
        private bool _languageUpdated;
        /// <summary>
        /// Index of the language that is currently applied; OnPropertyHasChanged compares
        /// SelectedLanguageIndex against it to decide whether updating is allowed.
        /// </summary>
        private int originalSelectedIndex;

        private readonly ITranslator _translator;
        #endregion
        #region Binding Properties

        public int SelectedLanguageIndex
        {
            get => _selectedLanguageIndex;
            set
            {
                SetProperty(ref _selectedLanguageIndex, value);
            }
        }

        public ObservableCollection<Language> AppLanguages
        {
            get => _appLanguages;
            private set { SetProperty(ref _appLanguages, value); }
        }

        public bool CanUpdate
        {
            get => _canUpdate;
            set { SetProperty(ref _canUpdate, value); }
        }

        public bool LanguageUpdated
        {
            get => _languageUpdated;
            set { SetProperty(ref _languageUpdated, value); }
        }

        #endregion
        #region Commands
        public ICommand StartUpdate { get; }
        public ICommand BackToUserProfile { get; }
        #endregion

        #region Constructor

        public ChangeLanguageViewModelBase(Info                   info,
                                           IMessagingService      msgService,
                                           EnumeratorService      enumeratorService,
                                           NetworkService         networkService,
                                           SurveySyncController   surveySyncController,
                                           ITranslator            translator) : base(info,
                                                                                     msgService, 
                                                                                     enumeratorService,
                                                                                     networkService,
                                                                                     surveySyncController)
        {
            // Only the translator is kept here; the other services are handed to the base class.
            _translator = translator ?? throw new ArgumentNullException(nameof(translator));

            BackToUserProfile = new Command(
                () =>
                {
                    OnBackButton();
                });

            // IsBusy is reset by the finally block in StartUpdateActionAsync even when applying
            // the language throws.
            StartUpdate = new Command(async () =>
            {
                await StartUpdateActionAsync();
            });
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Init runs again each time the page appears, so the list and baseline match whichever
            // culture is loaded at that moment.
            Init();
        }

        #endregion

        public void Init()
        {
            List<Language> list         = _translator.GetSupportedLanguages();
            string         userLanguage = _translator.GetLoadedCulture();

            // If the translator returns null, the previous AppLanguages and both indices stay as
            // they were.
            if (list != null)
            {
                // The list is sorted before FindIndex, so the index refers to the sorted order
                // that the bound list shows.
                list = list.OrderBy(x => x.FullName).ToList();
                int selectedIndex = list.FindIndex(x => x.Culture == userLanguage);

                AppLanguages = new ObservableCollection<Language>(list);

                // The baseline is set before SelectedLanguageIndex. A change hook run for the
                // selection then sees them equal and leaves CanUpdate off, unless LanguageUpdated
                // is set.
                originalSelectedIndex = selectedIndex;
                SelectedLanguageIndex = selectedIndex;
            }
        }

        /// <summary>
        /// Skips changes to CanUpdate and LanguageUpdated, which this method writes itself.
        /// Example: baseline 2, the user selects 4, so CanUpdate becomes true and LanguageUpdated
        /// false. Selecting 2 again clears CanUpdate. After a successful update, baseline and
        /// selection are equal and LanguageUpdated is true, so CanUpdate keeps its value.
        /// </summary>
        public override void OnPropertyHasChanged(string propertyName)
        {
            base.OnPropertyHasChanged(propertyName);

            if (propertyName != nameof(CanUpdate) && propertyName != nameof(LanguageUpdated))
            {
                // A selection of -1 leaves both flags untouched.
                if (SelectedLanguageIndex > -1)
                {
                    if(SelectedLanguageIndex != originalSelectedIndex)
                    {
                        CanUpdate = true;
                        LanguageUpdated = false;
                    }
                    else
                    {
                        if (!LanguageUpdated)
                            CanUpdate = false;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh ChangeLanguageView bound to the given context; StartUpdateActionAsync
        /// passes this view model itself.
        /// </summary>
        public Xamarin.Forms.View RecreateView(object bindingContext)
        {
            return new ChangeLanguageView()
            {
                BindingContext = bindingContext
            };
        }

        #region Commands

        private async Task StartUpdateActionAsync()
        {
            IsBusy = true;
            try
            {
                // The steps below run only if setting the culture of the selected entry completes
                // without throwing.
                await Translate.SetLanguageAsync(AppLanguages[SelectedLanguageIndex].Culture);

                QuickTranslate.ClearStoredTranslations();
                // FlowDirection is read again from Translate after the switch, so right-to-left
                // layout follows the new culture.
                FlowDirection = Translate.FlowDirection;
                LanguageUpdated = true;
                // Moving the baseline makes OnPropertyHasChanged treat the applied language as the
                // current one from now on.
                originalSelectedIndex = SelectedLanguageIndex;

                Xamarin.Forms.View viewChangeLanguage = RecreateView(this);
                // The new body keeps this view model as its binding context, so the list,
                // selection and flags carry over.
                this.PageController.LoadBody(viewChangeLanguage);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
    }
}
