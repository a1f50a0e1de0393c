/*
 * Fills a settings page with the user's team flag, gender, roles, current language and language
 * proficiencies, all read from EnumeratorService.EnumeratorInfo. OnAppearing sets the simple
 * fields synchronously and then loads languages on a background task. That task reads
 * AssignedTeams, so AssignedTeams must be set first. Users with teams get languages from
 * EnumeratorInfo.Languages, and the rest get them from AppLanguages. Missing or unexpected data
 * falls back to translated defaults and log entries, and the change-language command and the back
 * button swap the page body for other settings views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class SettingsUserProfileViewModel : CatiBodyViewModelBase
    {
        /// <summary>
        /// True when EnumeratorInfo lists at least one account id. It decides which language source
        /// LoadUserLanguagesAsync uses.
        /// </summary>
        private bool _assignedTeams;
        public bool AssignedTeams
        {
            get => _assignedTeams;
            set => SetProperty(ref _assignedTeams, value);
        }

        private string _gender;
        public string Gender
        {
            get => _gender;
            set => SetProperty(ref _gender, value);
        }

        private string _roles;
        public string Roles
        {
            get => _roles;
            set => SetProperty(ref _roles, value);
        }

        private string _language;
        public string Language
        {
            get => _language;
            set => SetProperty(ref _language, value);
        }

        /// <summary>
        /// Assigned only when a non-empty list loads, so an earlier value stays bound when loading
        /// yields nothing.
        /// </summary>
        private IList<ILanguageProficiency> _userLanguages;
        public IList<ILanguageProficiency> UserLanguages
        {
            get => _userLanguages;
            set => SetProperty(ref _userLanguages, value);
        }

        private readonly IViewFactory _viewFactory;
        private readonly EnumeratorService _enumeratorService;
        private readonly InterviewerAppService _appService;

        public ICommand ChangeLanguageCommand { get; }

        public SettingsUserProfileViewModel(IViewFactory viewFactory, IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService, SurveySyncController surveySyncController, InterviewerAppService appService) : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _appService = appService ?? throw new ArgumentNullException(nameof(appService));

            ChangeLanguageCommand = new Command(() => { ChangeLanguageAction(); });
        }

        public override bool OnBackButton()
        {
            var view = _viewFactory.GetView<SettingsHomeViewModel>();
            PageController.LoadBody(view);
            return true;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // A null at any step counts as zero accounts, which gives false.
            AssignedTeams = (_enumeratorService?.EnumeratorInfo?.AccountIds?.Count ?? 0) > 0;
            Gender = GetGender();
            Roles = GetRoles();
            // Empty when no language is loaded.
            Language = Translate.GetLoadedLanguage()?.FullName ?? string.Empty;

            // Started after AssignedTeams is set above, because the task branches on it. It is not
            // awaited, so OnAppearing returns before languages arrive.
            Task.Run(async () => { await LoadUserLanguagesAsync(); });
        }

        private string GetGender()
        {
            // Returned as is when the gender is missing or is neither male nor female.
            string retVal = QuickTranslate.CommonUnknown;

            // Lower-cased so that "Male", "MALE" and "male" all match the cases below.
            string gender = _enumeratorService?.EnumeratorInfo?.Gender?.ToLower();
            if (string.IsNullOrEmpty(gender))
            {
                Log.Warning("No gender listed");
            }
            else
            {
                switch (gender)
                {
                    case "male":
                        retVal = Translate.GetTranslation("common.male", "Male");
                        break;

                    case "female":
                        retVal = Translate.GetTranslation("common.female", "Female");
                        break;

                    default:
                        Log.Error("Unknwon Gender: " + gender);
                        break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Joins translated role names with " / ". For example, "Interviewer" and "Interview
        /// Manager" give "Operator / Manager" under the default translations. Unknown roles are
        /// skipped, so a list holding only unknown roles gives an empty string, while a null or
        /// empty list gives the translated "None".
        /// </summary>
        private string GetRoles()
        {
            StringBuilder sb = new StringBuilder();

            var roles = _enumeratorService?.EnumeratorInfo?.Roles;
            if (roles != null && roles.Count > 0)
            {
                foreach (var r in roles)
                {
                    string translation = null;

                    // A null role is turned into an empty string so that it falls to the default
                    // case. Matching is exact and case-sensitive.
                    switch (r ?? string.Empty)
                    {
                        case "Interviewer":
                            translation = Translate.GetTranslation("login.profile_operator", "Operator");
                            break;

                        case "Interview Supervisor":
                            translation = Translate.GetTranslation("login.profile_supervisor", "Supervisor");
                            break;

                        case "Interview Manager":
                            translation = Translate.GetTranslation("login.profile_manager", "Manager");
                            break;

                        default:
                            Log.Info("Undefined role " + r + ", not adding to the list");
                            translation = null;
                            break;
                    }

                    if (!string.IsNullOrEmpty(translation))
                    {
                        // The separator goes only between names, never before the first one.
                        if (sb.Length > 0)
                        {
                            sb.Append(" / ");
                        }
                        sb.Append(translation);
                    }
                }
            }
            else
            {
                // Returns early, so a user without roles gets "None" rather than an empty string.
                Log.Warning("User " + _enumeratorService?.EnumeratorInfo?.Email + " (" + _enumeratorService?.EnumeratorInfo?.UserId + ") has no assigned roles");
                return Translate.GetTranslation("common.none", "None");
            }

            return sb.ToString();
        }

        private async Task LoadUserLanguagesAsync()
        {
            // Awaited before the lists are read, so the app service finishes loading languages
            // before either source is used.
            await _appService.LoadLanguagesAsync();

            IList<ILanguageProficiency> userLanguages = null;
            if (AssignedTeams)
            {
                userLanguages = LoadLanguagesAssignedTeam();
            }
            else
            {
                userLanguages = LoadLanguagesNotAssignedTeam();
            }

            // A null or empty result leaves UserLanguages untouched. Non-empty results are
            // assigned on the UI thread, because this runs on a background task.
            if (userLanguages != null && userLanguages.Count > 0)
            {
                ThreadHelper.RunOnUiThread(() =>
                {
                    UserLanguages = userLanguages;
                });
            }
        }

        private IList<ILanguageProficiency> LoadLanguagesAssignedTeam()
        {
            // Maps each team language to a proficiency model. The result is null if EnumeratorInfo
            // or Languages is missing, and the caller treats that the same as an empty list.
            var userLanguages = _enumeratorService?.EnumeratorInfo?.Languages?.Select(l => l.GetLanguageProficiencyModel()).ToList();
            if (userLanguages == null || userLanguages.Count <= 0)
            {
                Log.Warning("User assigned a team but no valid languages sent in EnumeratorInfo.Languages");
            }

            return userLanguages;
        }

        private IList<ILanguageProficiency> LoadLanguagesNotAssignedTeam()
        {
            // Same mapping from AppLanguages, used for users with no team accounts.
            var userLanguages = _enumeratorService?.EnumeratorInfo?.AppLanguages?.Select(al => al.GetLanguageProficiencyModel()).ToList();
            if (userLanguages == null || userLanguages.Count <= 0)
            {
                Log.Warning("User not assigned a team and no valid languages sent in EnumeratorInfo.AppLanguages");
            }

            return userLanguages;
        }

        private void ChangeLanguageAction()
        {
            // Loads the change-language view into the current page body rather than opening a new
            // page.
            var view = _viewFactory.GetView<SettingsChangeLanguageViewModel>();
            PageController.LoadBody(view);
        }

    }
}
