/*
 * Backs a login-flow page where the user lists the languages they know and rates understanding,
 * speaking, reading and writing for each one. On appearing, it loads the full language list from
 * the interviewer app service once, then builds one row per language saved in the enumerator info,
 * or a single blank row if none is saved. Only one row is editable at a time, and
 * AvailableLanguages leaves out languages already taken by locked rows. Edit and remove links ask
 * for confirmation before changing rows. Rows are written back to the enumerator info on back and
 * on disappearing, and Continue opens the history page only when every row reports that it is
 * filled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Login;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.FileSystem.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.ViewModels;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Login
{
    /// <summary>
    /// Each row is constructed with this view model as its argument.
    /// </summary>
    public class ProfileInfoLanguagesViewModel : CatiBodyViewModelBase
    {
        /// <summary>
        /// A subset of _allLanguages that UpdateAvailableProficiencies rebuilds as a new list each
        /// time rows are locked, unlocked, added or removed.
        /// </summary>
        IList<SurveyLanguage> _availableLanguages;
        ObservableCollection<LanguageProficiencyEditableModel> _proficiencies;
        private bool _isFormFilled;
        private string _continueErrorText;
        /// <summary>
        /// A cache of every survey language that stays null until the first load finishes, after
        /// which later appearances reuse it without reloading.
        /// </summary>
        private IList<SurveyLanguage> _allLanguages;
        /// Services /////////////////////////////////////////////////
        private readonly IViewFactory _viewFactory;
        private readonly IFileSystemMobile _fileSystem;
        private readonly EnumeratorService _enumeratorService;
        private readonly InterviewerAppService _catiService;

        /// Properties /////////////////////////////////////////////////
        private LoginPageController LoginController => Page?.BindingContext as LoginPageController;
        /// <summary>
        /// The proficiency integers on a row are indexes into this list, and SaveFormData turns
        /// each index into the option's Key.
        /// </summary>
        public IList<KeyTranslation> ProficiencyOptions => AppConsts.ProficiencyOptions;
        /// Commands /////////////////////////////////////////////////
        public ICommand AddLanguageCommand { get; }
        public ICommand ListLinkCommand { get; }
        public ICommand ContinueCommand { get; }
        /// Bindings /////////////////////////////////////////////////
        public IList<SurveyLanguage> AvailableLanguages
        {
            get => _availableLanguages;
            set => SetProperty(ref _availableLanguages, value);
        }
        public ObservableCollection<LanguageProficiencyEditableModel> Proficiencies
        {
            get => _proficiencies;
            set => SetProperty(ref _proficiencies, value);
        }

        /// <summary>
        /// Only CheckFormValidity sets this, so it can lag behind row edits until the next check.
        /// </summary>
        public bool IsFormFilledOut
        {
            get => _isFormFilled;
            set => SetProperty(ref _isFormFilled, value);
        }

        public string ContinueErrorText
        {
            get => _continueErrorText;
            set => SetProperty(ref _continueErrorText, value);
        }
        /// Constructor and Initalize /////////////////////////////////////////////////
        public ProfileInfoLanguagesViewModel(Info info, IViewFactory viewFactory, IMessagingService msgService, IFileSystemMobile fileSystem, EnumeratorService enumeratorService, NetworkService networkService, SurveySyncController surveySyncController, InterviewerAppService catiService)
            : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _catiService = catiService ?? throw new ArgumentNullException(nameof(catiService));
            // The bound link passes its LinkData, which carries the row as its command parameter.
            ListLinkCommand = new Command(data => ListLinkAction(data));
            AddLanguageCommand = new Command(AddLanguageAction);
            ContinueCommand = new Command(ContinueAction);
        }

        /// <summary>
        /// Called when the view is shown.
        /// Logic runs here that should be triggered everytime page is accessed
        /// </summary>
        public override void OnShow()
        {
            base.OnShow();
            // Enables back so OnBackButton can return to the generic profile page, and clears any
            // footer view left by another page.
            LoginController.IsBackAvailable = true;
            LoginController.FooterViewModel.CustomView = null;
        }

        /// <summary>
        /// Called when the view appears in the window
        /// Logic should run that will always run on load, but is not needed during the intialization of the app
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            // Languages must be loaded before the form data, because LoadFormDataAsync looks up
            // saved codes in _allLanguages. The bound rows are built on the UI thread.
            ThreadHelper.RunOnUiThread(async () =>
            {
                try
                {
                    await LoadAllLanguagesAsync();
                    await LoadFormDataAsync();
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to load languages", ex);
                }
            });
        }
        /// <summary>
        /// Alerts when a property from the viewModel has been updated and has been bound to the UI.
        /// If you have two windows/pages where the information should be the same express this here
        /// eg: (When page_A's UserName has changed, make page_B's UserName change via the OnPropertyHasChanged method)
        /// </summary>
        /// <param name="propertyName"></param>
        public override void OnPropertyHasChanged(string propertyName)
        {
            base.OnPropertyHasChanged(propertyName);
            Log.Info($"Changed {propertyName}");
        }

        public override bool OnBackButton()
        {
            // Saves the rows into the enumerator info before leaving, so edits survive the trip
            // back to the generic page.
            SaveFormData();
            var view = _viewFactory.GetView<ProfileInfoGenericViewModel>();
            PageController.LoadBody(view);
            return true;
        }

        public override void OnDisappearing()
        {
            // Saves on every disappearance as well, so leaving by any route keeps the current
            // rows.
            SaveFormData();
            base.OnDisappearing();
        }
        /// <summary>
        /// A null collection counts as unfilled, but an empty one passes because the loop finds no
        /// unfilled row; for example, with three rows where the second is unfilled, the loop stops
        /// at the second row and the result is false.
        /// </summary>
        public void CheckFormValidity()
        {
            if (Proficiencies == null)
            {
                IsFormFilledOut = false;
                return;
            }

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
        private void AddLanguageAction()
        {
            // Adding an entry locks all existing ones, keeping a single editable row. The new
            // blank entry makes the form incomplete until it is filled. Nothing happens before
            // the rows are loaded.
            if (Proficiencies == null)
            {
                return;
            }
            foreach (var p in Proficiencies)
            {
                p.IsEditable = false;
            }
            // Rebuilding the available list after this row is added lets the row that was just
            // locked drop its language from the choices.
            Proficiencies.Add(new LanguageProficiencyEditableModel(this) { IsEditable = true });
            UpdateAvailableProficiencies();
            CheckFormValidity();
        }

        private void ContinueAction()
        {
            // Rows can change without a check running, so validity is recomputed here before it
            // decides.
            CheckFormValidity();

            if (!IsFormFilledOut)
            {
                ContinueErrorText = Translate.GetTranslation("settings.error_missing_info", "All sections need to be filled out fully");
                return;
            }
            
            var view = _viewFactory.GetView<ProfileInfoHistoryViewModel>();
            this.PageController.LoadBody(view);
        }
        /// <summary>
        /// Acts only when a LinkData carries a row as its parameter and has a non-blank href, which
        /// is matched case-insensitively against "edit:" and "remove:"; any other href is logged.
        /// </summary>
        private void ListLinkAction(object data)
        {
            if (data is LinkData linkData)
            {
                if (linkData.LinkCommandParameter is LanguageProficiencyEditableModel item)
                {
                    var hrefVal = linkData.GetAttributeValue("href");

                    if (!string.IsNullOrWhiteSpace(hrefVal))
                    {
                        switch (hrefVal.ToLower())
                        {
                            case "edit:":
                                {
                                    string dialogEditMsg = Translate.GetTranslation("login.profile_change_lang_msg", "Would you like to make edits to your capabilities for the language:");
                                    // A CultureIndex of zero or more means a language is chosen,
                                    // so its name is appended in bold to the dialog's HTML
                                    // message.
                                    if (item.CultureIndex >= 0)
                                    {
                                        dialogEditMsg += "<br /><br /><b >" + item.CultureDisplay + "</ b>";
                                    }
                                    Alerts.ShowAcceptDenyInfoDialog(Page, QuickTranslate.DialogEdit,
                                        dialogEditMsg,
                                        QuickTranslate.DialogYes, QuickTranslate.DialogCancel, async () =>
                                        {
                                            // On accept, the tapped row becomes the single
                                            // editable row.
                                            await UpdateProficienciesDisplayAsync(item);
                                        }, null, null, true);
                                    break;
                                }
                            case "remove:":
                                {
                                    string dialogDelMsg = "Are you sure you would like to remove the language:";
                                    if (item.CultureIndex >= 0)
                                    {
                                        dialogDelMsg += "<br /><br /><b >" + item.CultureDisplay + "</ b>";
                                    }
                                    Alerts.ShowAcceptDenyWarnDialog(Page, QuickTranslate.DialogRemove,
                                        dialogDelMsg,
                                        QuickTranslate.DialogRemove, QuickTranslate.DialogCancel, async () =>
                                        {
                                            await RemoveProficiency(item);
                                        }, null, null, "Start", true);
                                    break;
                                }
                            default:
                                {
                                    Log.Critical($"Unknwon link tag in languages: {hrefVal}");
                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The redisplay runs without a selection, so the first remaining row becomes editable; if
        /// the last row was removed, the redisplay only logs.
        /// </summary>
        private async Task RemoveProficiency(LanguageProficiencyEditableModel item)
        {
            Proficiencies.Remove(item);
            await UpdateProficienciesDisplayAsync();
        }
        /// <summary>
        /// The service is called only while the cache is empty.
        /// </summary>
        private async Task LoadAllLanguagesAsync()
        {
            if (_allLanguages == null)
            {
                _allLanguages = await _catiService.LoadLanguagesAsync();
            }
        }

        /// <summary>
        /// Keeps a language when no row uses its culture or when the row using it is editable,
        /// matching on the first row with that culture. For example, with all languages en, fr and
        /// de, a locked en row and an editable fr row, the result is fr and de. Entries without a
        /// culture are logged and skipped. A null cache gives an empty list, and Proficiencies must
        /// be set whenever the cache has entries.
        /// </summary>
        public void UpdateAvailableProficiencies()
        {
            var newAvailable = new List<SurveyLanguage>();
            if (_allLanguages != null)
            {
                foreach (var sl in _allLanguages)
                {
                    if (!string.IsNullOrEmpty(sl?.Culture))
                    {
                        LanguageProficiencyEditableModel item = Proficiencies.FirstOrDefault(p => sl.Culture.Equals(p.Culture));
                        if ((item == null) || item.IsEditable)
                        {
                            newAvailable.Add(sl);
                        }
                    }
                    else
                    {
                        Log.Critical($"{nameof(SurveyLanguage)} does not have a {nameof(SurveyLanguage.Culture)}! Id is {sl.Id} and name is {sl.FullName}");
                    }
                }
            }
            AvailableLanguages = newAvailable;
        }
        /// <summary>
        /// With no selection, row 0 is chosen. All rows are locked and the chosen row is unlocked
        /// before the available list is rebuilt, so the chosen row's language stays in the list.
        /// </summary>
        private async Task UpdateProficienciesDisplayAsync(LanguageProficiencyEditableModel selected = null)
        {
            var numItems = Proficiencies?.Count ?? 0;
            if (numItems <= 0)
            {
                Log.Critical("It shouldn't be possible to have a Proficiencies size of 0.");
                await Task.Delay(0);
            }
            else
            {
                int sel = 0;
                if (selected != null)
                    sel = Proficiencies.IndexOf(selected);

                foreach (var p in Proficiencies)
                {
                    p.IsEditable = false;
                }
                Proficiencies[sel].IsEditable = true;

                UpdateAvailableProficiencies();
                string cult = Proficiencies[sel].Culture;
                // CultureIndex is taken against AvailableLanguages, not _allLanguages. For
                // example, if the available list is fr and de and the row's culture is de, the
                // index is 1; with no culture or no match, it is -1.
                if (cult != null && AvailableLanguages.FirstOrDefault(al => cult.Equals(al.Culture)) is SurveyLanguage sLang)
                {
                    Proficiencies[sel].CultureIndex = AvailableLanguages.IndexOf(sLang);
                }
                else
                {
                    Proficiencies[sel].CultureIndex = -1;
                }

                // Adding or removing rows can change whether the form is complete, so validity is
                // refreshed here.
                CheckFormValidity();
            }
        }

        /// <summary>
        /// Builds rows from the saved app languages and needs _allLanguages loaded first. Codes
        /// that are blank, that have no matching survey language, or whose match lacks a culture or
        /// full name are logged and skipped. The rows are collected in a temporary collection and
        /// assigned in one step.
        /// </summary>
        private async Task LoadFormDataAsync()
        {
            var tempProfiencies = new ObservableCollection<LanguageProficiencyEditableModel>();
            if (_enumeratorService.EnumeratorInfo?.AppLanguages?.Count > 0)
            {
                foreach (var appLang in _enumeratorService.EnumeratorInfo.AppLanguages)
                {
                    if (string.IsNullOrWhiteSpace(appLang.LangCode))
                    {
                        Log.Error($"No LangCode for language '{appLang.Name}'");
                        continue;
                    }
                    var sLang = _allLanguages.FirstOrDefault(sl => sl.Culture.Equals(appLang.LangCode));
                    if (sLang == null)
                    {
                        Log.Warning($"No matching SurveyLanguage for {appLang.LangCode}");
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(sLang.Culture) || string.IsNullOrWhiteSpace(sLang.FullName))
                    {
                        Log.Critical($"{appLang.LangCode} had a SurveyLanguage that is either missing Culture ({sLang.Culture}) or FullName({sLang.FullName})");
                        continue;
                    }
                    var newProf = new LanguageProficiencyEditableModel(this)
                    {
                        Culture = sLang?.Culture,
                        CultureDisplay = sLang?.FullName,
                        CultureIndex = sLang == null ? -1 : _allLanguages.IndexOf(sLang)
                    };
                    // Each saved skill is turned back into an index into ProficiencyOptions, so a
                    // row reads the same values that SaveFormData wrote.
                    newProf.UnderstandingProficiency = appLang.GetProficiencyIndexForSkill(LanguageSkill.Understand);
                    newProf.SpokeProficiency = appLang.GetProficiencyIndexForSkill(LanguageSkill.Speak);
                    newProf.ReadingProficiency = appLang.GetProficiencyIndexForSkill(LanguageSkill.Read);
                    newProf.WritingProficiency = appLang.GetProficiencyIndexForSkill(LanguageSkill.Write);
                    tempProfiencies.Add(newProf);
                }
            }
            if (tempProfiencies.Count <= 0)
            {
                Log.Info("No pre-existing proficiencies");
                // Ensures at least one row exists, so the redisplay has a row to unlock.
                tempProfiencies.Add(new LanguageProficiencyEditableModel(this));
            }
            Proficiencies = tempProfiencies;
            await UpdateProficienciesDisplayAsync();
        }
        private void SaveFormData()
        {
            // While the rows are still null, before the first load, the saved languages are left
            // untouched.
            if (Proficiencies != null)
            {
                IList<AppLanguage> langUpdates = new List<AppLanguage>();
                foreach (var item in Proficiencies)
                {
                    var langCode = item.Culture;
                    // A row with no chosen culture is saved with a null name as well as a null
                    // code.
                    var langName = string.IsNullOrEmpty(item.Culture) ? null : item.CultureDisplay;
                    var skillMap = new Dictionary<string, string>();
                    // Only skills with a chosen option go into the map; for example, understanding
                    // at index 2 with the other skills at -1 gives the single entry Understand
                    // mapped to ProficiencyOptions[2].Key.
                    AddProficiency(ref skillMap, item, LanguageSkill.Understand);
                    AddProficiency(ref skillMap, item, LanguageSkill.Speak);
                    AddProficiency(ref skillMap, item, LanguageSkill.Read);
                    AddProficiency(ref skillMap, item, LanguageSkill.Write);
                    AppLanguage langUpdate = new AppLanguage()
                    {
                        LangCode = langCode,
                        Name = langName,
                        LanguageSkills = skillMap
                    };
                    langUpdates.Add(langUpdate);
                }
                // An empty row collection clears the saved languages to null rather than leaving
                // an empty list.
                if (langUpdates.Count <= 0)
                {
                    _enumeratorService.EnumeratorInfo.AppLanguages = null;
                    return;
                }
                _enumeratorService.EnumeratorInfo.AppLanguages = langUpdates;
            }
        }
        private void AddProficiency(ref Dictionary<string, string> langSkills, LanguageProficiencyEditableModel item, LanguageSkill skill)
        {
            // An index below zero means nothing is chosen or the skill is unknown, so no entry is
            // added; each skill is added once per new map, so Add meets no duplicate key.
            int indx = GetProficiencyOptionIndex(item, skill);
            if (indx >= 0)
            {
                langSkills.Add(skill.ToString(), AppConsts.ProficiencyOptions[indx].Key);
            }
        }

        /// <summary>
        /// Maps each skill to its row field, and logs and returns -1 for any other skill so that
        /// AddProficiency skips it.
        /// </summary>
        private int GetProficiencyOptionIndex(LanguageProficiencyEditableModel item, LanguageSkill skill)
        {
            switch (skill)
            {
                case (LanguageSkill.Understand):
                    return item.UnderstandingProficiency;
                case (LanguageSkill.Speak):
                    return item.SpokeProficiency;
                case (LanguageSkill.Read):
                    return item.ReadingProficiency;
                case (LanguageSkill.Write):
                    return item.WritingProficiency;
            }
            Log.Info($"No known drop-down for skill \"{skill}\"");
            return -1;
        }
    }
}
