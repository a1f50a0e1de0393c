/*
 * Lets the user list the languages they know, each rated on understanding, speaking, reading and
 * writing. On appearing it loads the full language list from the interviewer app service, then
 * builds one row per saved entry in the enumerator info's AppLanguages, adding a blank row if none
 * match. Only one row is editable at a time: UpdateProficienciesDisplayAsync picks it and rebuilds
 * AvailableLanguages, which leaves out languages already taken by locked rows. Rows are written
 * back to EnumeratorInfo.AppLanguages when going back and on disappearing. Continue moves to the
 * history step only when every row is filled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CATI.Core.Messages;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.FileSystem.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Authentication.Models;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.PagesWithSubviews.Services;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class ProfileInfoLanguagesViewModel : CatiBodyViewModelBase
    {
        #region PERSISTENT_DATA

        /// <summary>
        /// The rows' skill values are positions in this list; SaveFormData turns each position back
        /// into the option's Key.
        /// </summary>
        public IList<KeyTranslation> ProficiencyOptions => AppConsts.ProficiencyOptions;

        #endregion
        /// <summary>
        /// Null when Page is unset or its binding context is another type.
        /// </summary>
        private LoginPageController LoginController => Page?.BindingContext as LoginPageController;

        #region COMMANDS
        public System.Windows.Input.ICommand AddLanguageCommand { get; }
        public System.Windows.Input.ICommand ListLinkCommand { get; }
        public System.Windows.Input.ICommand ContinueCommand { get; }
        #endregion

        /// <summary>
        /// The choices for the editable row, rebuilt as a new list by UpdateAvailableProficiencies
        /// so the property setter fires each time.
        /// </summary>
        private IList<SurveyLanguage> _availableLanguages;
        public IList<SurveyLanguage> AvailableLanguages
        {
            get => _availableLanguages;
            set => SetProperty(ref _availableLanguages, value);
        }

        /// <summary>
        /// Null until LoadFormDataAsync finishes, which is why the actions and SaveFormData check
        /// it first.
        /// </summary>
        private ObservableCollection<LanguageProficiencyEditableModel> _proficiencies = null;

        public ObservableCollection<LanguageProficiencyEditableModel> Proficiencies
        {
            get => _proficiencies;
            set => SetProperty(ref _proficiencies, value);
        }

        /// <summary>
        /// Written only by CheckFormValidity.
        /// </summary>
        private bool _isFormFilled;
        public bool IsFormFilledOut
        {
            get => _isFormFilled;
            set => SetProperty(ref _isFormFilled, value);
        }

        private string _continueErrorText;
        public string ContinueErrorText
        {
            get => _continueErrorText;
            set => SetProperty(ref _continueErrorText, value);
        }

        private readonly IViewFactory _viewFactory;
        private readonly IFileSystemMobile _fileSystem;
        private readonly EnumeratorService _enumeratorService;
        private readonly InterviewerAppService _catiService;
        /// <summary>
        /// The full language list, cached after the first load so later appearances of this view
        /// reuse it.
        /// </summary>
        private IList<SurveyLanguage> _allLanguages = null;

        public ProfileInfoLanguagesViewModel(IViewFactory viewFactory,
            IMessagingService msgService,
            IFileSystemMobile fileSystem,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            SurveySyncController surveySyncController,
            InterviewerAppService catiService)
            : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new System.ArgumentNullException(nameof(viewFactory));
            _fileSystem = fileSystem ?? throw new System.ArgumentNullException(nameof(fileSystem));
            _enumeratorService = enumeratorService ?? throw new System.ArgumentNullException(nameof(enumeratorService));
            _catiService = catiService ?? throw new System.ArgumentNullException(nameof(catiService));

            // ListLinkCommand receives the tapped link's data, which carries the row it belongs
            // to.
            ListLinkCommand = new Command((data) => { ListLinkAction(data); });
            AddLanguageCommand = new Command(() => { AddLanguageAction(); });
            ContinueCommand = new Command(() => { ContinueAction(); });
        }

        #region NAV_CONTROLLER
        public override void OnShow()
        {
            base.OnShow();

            LoginController.IsBackAvailable = true;
            LoginController.FooterViewModel.CustomView = null;
        }
        public override void OnAppearing()
        {
            base.OnAppearing();

            // The load is awaited on the UI thread, so Proficiencies is set later. It must stay in this
            // order: LoadFormDataAsync looks up entries in _allLanguages, which only
            // LoadAllLanguagesAsync fills.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await LoadAllLanguagesAsync();
                    await LoadFormDataAsync();
                }
                catch (Exception ex)
                {
                    Log.Error($"Failed to load languages: {ex}");
                }
            });
        }

        public override void OnPropertyHasChanged(string propertyName)
        {
            base.OnPropertyHasChanged(propertyName);
            Log.Info($"Changed {propertyName}");
        }
        #endregion

        public override bool OnBackButton()
        {
            // Saved before navigating so edits survive the trip back to the generic profile step.
            SaveFormData();

            var view = _viewFactory.GetView<ProfileInfoGenericViewModel>();
            PageController.LoadBody(view);

            return true;
        }

        public override void OnDisappearing()
        {
            // Leaving by any route also stores the rows; SaveFormData writes nothing while
            // Proficiencies is null, so leaving before the load finishes keeps the stored
            // languages.
            SaveFormData();

            base.OnDisappearing();
        }

        /// <summary>
        /// An empty but loaded collection counts as filled, since the loop has nothing to reject;
        /// null counts as not filled.
        /// </summary>
        public void CheckFormValidity()
        {
            if (null == Proficiencies)
            {
                IsFormFilledOut = false;
            }
            else
            {
                foreach (var item in Proficiencies)
                {
                    if (!item.IsEntryFilled)
                    {
                        IsFormFilledOut = false;
                        return;
                    }
                }

                IsFormFilledOut = true;
            }
        }

        /// <summary>
        /// Locks every existing row and appends a new editable one, keeping a single editable row.
        /// It does nothing before Proficiencies is loaded.
        /// </summary>
        private void AddLanguageAction()
        {
            if (null == Proficiencies)
            {
                return;
            }

            foreach (var p in Proficiencies)
            {
                p.IsEditable = false;
            }
            Proficiencies.Add(new LanguageProficiencyEditableModel(this) { IsEditable = true });
            // The rows just locked now take their languages out of the choices; the new row has no
            // culture yet, so it removes nothing.
            UpdateAvailableProficiencies();
            CheckFormValidity();
        }

        private void ContinueAction()
        {
            // Re-checked here because row edits may not have triggered a check; the error text
            // stays on the page until something else changes it.
            CheckFormValidity();
            if (!IsFormFilledOut)
            {
                ContinueErrorText = Translate.GetTranslation("settings.error_missing_info", "All sections need to be filled out fully");
                return;
            }

            var view = _viewFactory.GetView<ProfileInfoHistoryViewModel>();
            PageController.LoadBody(view);
        }

        /// <summary>
        /// Expects LinkData whose command parameter is the row; the href, lowercased, picks the
        /// action: "edit:" asks for confirmation and then makes that row the editable one,
        /// "remove:" asks and then deletes it. Any other tag is only logged.
        /// </summary>
        private void ListLinkAction(object data)
        {
            if (data is LinkData link)
            {
                if (link.LinkCommandParameter is LanguageProficiencyEditableModel item)
                {
                    // lpi == language proficiency info
                    var lpi = link.GetAttributeValue("href");
                    if (!string.IsNullOrWhiteSpace(lpi))
                    {
                        lpi = lpi.ToLower();
                        switch (lpi)
                        {
                            case "edit:":
                                {
                                    var message = Translate.GetTranslation("login.profile_change_lang_msg", "Would you like to make edits to your capabilities for the language:");
                                    // A negative CultureIndex means no language is picked, so the
                                    // message then names none; the name is appended as bold
                                    // markup.
                                    if (item.CultureIndex >= 0)
                                    {
                                        message += "<br /><br /><b >" + item.CultureDisplay + "</ b>";
                                    }

                                    Dialog.Alerts.ShowAcceptDenyInfoDialog(Page,
                                        QuickTranslate.DialogEdit,
                                        message,
                                        QuickTranslate.DialogYes,
                                        QuickTranslate.DialogCancel,
                                        async () =>
                                        {
                                            await UpdateProficienciesDisplayAsync(item);
                                        });
                                }
                                break;
                            case "remove:":
                                {
                                    var message = "Are you sure you would like to remove the language:";
                                    if (item.CultureIndex >= 0)
                                    {
                                        message += "<br /><br /><b >" + item.CultureDisplay + "</ b>";
                                    }

                                    Dialog.Alerts.ShowAcceptDenyWarnDialog(Page,
                                        QuickTranslate.DialogRemove,
                                        message,
                                        QuickTranslate.DialogRemove,
                                        QuickTranslate.DialogCancel,
                                        async () =>
                                        {
                                            await RemoveProficiency(item);
                                        },
                                        null,
                                        null,
                                        "Start");
                                }
                                break;
                            default:
                                Log.Critical($"Unknwon link tag in languages: {lpi}");
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After removal the first row becomes editable. Example: rows [en, fr, de] with de
        /// editable; removing fr leaves [en, de] with en editable. Removing the last row leaves an
        /// empty list, which UpdateProficienciesDisplayAsync only logs.
        /// </summary>
        private async Task RemoveProficiency(LanguageProficiencyEditableModel item)
        {
            Proficiencies.Remove(item);

            await UpdateProficienciesDisplayAsync();
        }

        private async Task LoadAllLanguagesAsync()
        {
            if (null == _allLanguages)
            {
                _allLanguages = await _catiService.LoadLanguagesAsync();
            }
        }

        /// <summary>
        /// Keeps each language with a non-empty Culture that no row has claimed, or whose claiming
        /// row is the editable one. Example: all = [en, fr, de], rows fr (locked) and de (editable)
        /// give [en, de]. Languages without a Culture are logged and skipped. Expects Proficiencies
        /// to be set once _allLanguages is loaded.
        /// </summary>
        public void UpdateAvailableProficiencies()
        {
            var newAvailableLanguages = new List<SurveyLanguage>();
            if (null != _allLanguages)
            {
                foreach (var sl in _allLanguages)
                {
                    if (!string.IsNullOrEmpty(sl?.Culture))
                    {
                        var alreadySelected = Proficiencies.FirstOrDefault(p => sl.Culture.Equals(p.Culture));
                        if (null == alreadySelected || alreadySelected.IsEditable)
                        {
                            newAvailableLanguages.Add(sl);
                        }
                    }
                    else
                    {
                        Log.Critical($"{nameof(SurveyLanguage)} does not have a {nameof(SurveyLanguage.Culture)}! Id is {sl.Id} and name is {sl.FullName}");
                    }
                }
            }

            AvailableLanguages = newAvailableLanguages;
        }

        private async Task UpdateProficienciesDisplayAsync(LanguageProficiencyEditableModel selected = null)
        {
            // Nothing to select in an empty or unloaded list, so the method returns without
            // touching any row.
            if ((Proficiencies?.Count ?? 0) <= 0)
            {
                Log.Critical($"It shouldn't be possible to have a {nameof(Proficiencies)} size of 0.");
                await Task.Delay(0);
                return;
            }

            // With no row given, the first row becomes the editable one.
            var selectedIndex = 0;
            if (null != selected)
            {
                selectedIndex = Proficiencies.IndexOf(selected);
            }

            // All rows are locked first so exactly one stays editable.
            foreach (var p in Proficiencies)
            {
                p.IsEditable = false;
            }
            Proficiencies[selectedIndex].IsEditable = true;

            // Must run before the lookup below, because CultureIndex is a position in the rebuilt
            // AvailableLanguages. Example: all = [en, fr, de], fr locked, de selected: available
            // becomes [en, de], so de gets CultureIndex 1.
            UpdateAvailableProficiencies();

            var cult = Proficiencies[selectedIndex].Culture;
            var lang = (null != cult
                ? AvailableLanguages.FirstOrDefault(al => cult.Equals(al.Culture))
                : null);

            // -1 when the row has no culture yet or its culture is not among the choices.
            if (null != lang)
            {
                Proficiencies[selectedIndex].CultureIndex = AvailableLanguages.IndexOf(lang);
            }
            else
            {
                Proficiencies[selectedIndex].CultureIndex = -1;
            }

            CheckFormValidity();
        }

        /// <summary>
        /// Rebuilds the rows from the stored AppLanguages. Entries with no LangCode, no matching
        /// language or a matching language lacking Culture or FullName are logged and dropped.
        /// Depends on _allLanguages being loaded first.
        /// </summary>
        private async Task LoadFormDataAsync()
        {
            var loadedProficiencies = new ObservableCollection<LanguageProficiencyEditableModel>();

            if (_enumeratorService.EnumeratorInfo?.AppLanguages?.Count > 0)
            {
                foreach (var appLang in _enumeratorService.EnumeratorInfo.AppLanguages)
                {
                    if (string.IsNullOrWhiteSpace(appLang.LangCode))
                    {
                        Log.Error($"No LangCode for language '{appLang.Name}'");
                    }
                    else
                    {
                        // Matching is exact string equality between the stored LangCode and the
                        // language's Culture.
                        var surveyLan = _allLanguages.FirstOrDefault(sl => appLang.LangCode.Equals(sl?.Culture));
                        if (null == surveyLan)
                        {
                            Log.Warning($"No matching {nameof(SurveyLanguage)} for {appLang.LangCode}");
                        }
                        else if (string.IsNullOrWhiteSpace(surveyLan.Culture) ||
                          string.IsNullOrWhiteSpace(surveyLan.FullName))
                        {
                            Log.Critical($"{appLang.LangCode} had a {nameof(SurveyLanguage)} that is either missing Culture ({surveyLan.Culture}) or {nameof(SurveyLanguage.FullName)}({surveyLan.FullName})");
                        }
                        else
                        {
                            var item = new LanguageProficiencyEditableModel(this)
                            {
                                Culture = surveyLan?.Culture,
                                CultureDisplay = surveyLan?.FullName,
                                CultureIndex = (null == surveyLan ? -1 : _allLanguages.IndexOf(surveyLan)),
                            };

                            // The stored skills become positions in ProficiencyOptions, the same
                            // positions SaveFormData maps back to keys.
                            item.UnderstandingProficiency = appLang.GetProficiencyIndexForSkill(LanguageSkill.Understanding);
                            item.SpokeProficiency = appLang.GetProficiencyIndexForSkill(LanguageSkill.Speaking);
                            item.ReadingProficiency = appLang.GetProficiencyIndexForSkill(LanguageSkill.Reading);
                            item.WritingProficiency = appLang.GetProficiencyIndexForSkill(LanguageSkill.Writing);

                            loadedProficiencies.Add(item);
                        }
                    }
                }
            }

            // A blank row ensures the list is never empty after loading, so there is always a row
            // to edit.
            if (loadedProficiencies.Count <= 0)
            {
                Log.Info("No pre-existing proficiencies");
                loadedProficiencies.Add(new LanguageProficiencyEditableModel(this));
            }

            // The whole collection is replaced so the setter raises a change for the bound list.
            Proficiencies = loadedProficiencies;

            // Makes the first row editable and re-indexes its culture against AvailableLanguages.
            await UpdateProficienciesDisplayAsync();
        }

        /// <summary>
        /// Turns every row into an AppLanguage, blank rows included (with a null LangCode), and
        /// replaces EnumeratorInfo.AppLanguages with the result.
        /// </summary>
        private void SaveFormData()
        {
            if (null != Proficiencies)
            {
                IList<AppLanguage> appLangs = new List<AppLanguage>();
                foreach (var item in Proficiencies)
                {
                    var cult = item.Culture;
                    // A row without a culture gets a null Name so no leftover display text is
                    // stored.
                    var ncult = string.IsNullOrEmpty(item.Culture) ? null : item.CultureDisplay;

                    var field = new Dictionary<string, string>();

                    AddProficiency(ref field, item, LanguageSkill.Understanding);
                    AddProficiency(ref field, item, LanguageSkill.Speaking);
                    AddProficiency(ref field, item, LanguageSkill.Reading);
                    AddProficiency(ref field, item, LanguageSkill.Writing);

                    var newAppLang = new AppLanguage
                    {
                        LangCode = cult,
                        Name = ncult,
                        LanguageSkills = field,
                    };

                    appLangs.Add(newAppLang);
                }

                // No rows are stored as null, not as an empty list.
                if (appLangs.Count <= 0)
                {
                    _enumeratorService.EnumeratorInfo.AppLanguages = null;
                }
                else
                {
                    _enumeratorService.EnumeratorInfo.AppLanguages = appLangs;
                }
            }
        }

        /// <summary>
        /// A negative position means no option was chosen, so that skill is left out. Example:
        /// SpokeProficiency 2 adds key "Speaking" with ProficiencyOptions[2].Key. Each skill is
        /// added once per row, so the dictionary Add never meets a duplicate.
        /// </summary>
        private void AddProficiency(ref Dictionary<string, string> langSkills, LanguageProficiencyEditableModel item, LanguageSkill skill)
        {
            var curr = GetProficiencyOptionIndex(item, skill);
            if (curr >= 0)
            {
                langSkills.Add(skill.ToString(), AppConsts.ProficiencyOptions[curr].Key);
            }
        }

        private int GetProficiencyOptionIndex(LanguageProficiencyEditableModel item, LanguageSkill skill)
        {
            switch (skill)
            {
                case LanguageSkill.Understanding: return item.UnderstandingProficiency;
                case LanguageSkill.Speaking: return item.SpokeProficiency;
                case LanguageSkill.Reading: return item.ReadingProficiency;
                case LanguageSkill.Writing: return item.WritingProficiency;
            }

            // Skills without a matching row property give -1, so AddProficiency stores nothing for
            // them.
            Log.Info($"No known drop-down for skill \"{skill}\"");
            return -1;
        }
    }
}
