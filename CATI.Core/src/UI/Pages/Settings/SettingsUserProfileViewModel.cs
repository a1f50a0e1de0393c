/*
 * Fills a read-only user profile view for the settings page from the enumerator service's
 * EnumeratorInfo. OnAppearing sets team assignment, a localized gender, a slash-joined role list
 * and the loaded UI language. It then loads the user's language proficiencies off the UI thread.
 * AssignedTeams, set first, decides whether those proficiencies come from the team languages or
 * the app languages. The list is posted back on the UI thread only when it has entries. The back
 * button and the change-language command both replace the page body with another view from the
 * view factory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using GarmeRia.Core;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Login;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.Device.Extensions;
using static CATI.Core.UI.Components.QuickTranslate;

namespace CATI.Core.UI.Pages.Settings
{
    public class SettingsUserProfileViewModel : CatiBodyViewModelBase
    {
        /// <summary>
        /// True when EnumeratorInfo lists at least one account id. LoadUserLanguagesAsync reads it
        /// to pick the language source.
        /// </summary>
        public bool AssignedTeams
        {
            get => _assignedTeams;
            set => SetProperty(ref _assignedTeams, value);
        }
        private bool _assignedTeams;

        public string Gender
        {
            get => _gender;
            set => SetProperty(ref _gender, value);
        }
        private string _gender;

        public string Roles
        {
            get => _roles;
            set => SetProperty(ref _roles, value);
        }
        private string _roles;

        public string Language
        {
            get => _language;
            set => SetProperty(ref _language, value);
        }
        private string _language;

        public IList<ILanguageProficiency> UserLanguages
        {
            get => _userLanguages;
            set => SetProperty(ref _userLanguages, value);
        }
        private IList<ILanguageProficiency> _userLanguages;

        /// <summary>
        /// Built once in the constructor; it opens SettingsChangeLanguageViewModel in the page
        /// body.
        /// </summary>
        public ICommand ChangeLanguageCommand { get; }

        private readonly IViewFactory _viewFactory;
        private readonly EnumeratorService _enumeratorService;
        private readonly InterviewerAppService _appService;

        public SettingsUserProfileViewModel(Info info,
            IViewFactory viewFactory,
            IMessagingService msgService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            SurveySyncController surveySyncController,
            InterviewerAppService appService) : base(info, msgService, enumeratorService, networkService,
            surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new System.ArgumentNullException(nameof(viewFactory));
            _enumeratorService = enumeratorService ?? throw new System.ArgumentNullException(nameof(enumeratorService));
            _appService = appService ?? throw new System.ArgumentNullException(nameof(appService));
            ChangeLanguageCommand = new Command(() => ChangeLanguageAction());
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

            // A null anywhere in the chain counts as zero accounts, so AssignedTeams becomes
            // false.
            AssignedTeams = (_enumeratorService?.EnumeratorInfo?.AccountIds?.Count ?? 0) > 0;
            Gender = GetGender();
            Roles = GetRoles();
            // Shows an empty string when no language is loaded.
            Language = Translate.GetLoadedLanguage()?.FullName ?? System.String.Empty;

            // Runs after AssignedTeams is set, so the background load picks its language source
            // from the value computed for this appearance.
            ThreadHelper.RunOffUiThread(async () => await LoadUserLanguagesAsync());
        }

        private string GetGender()
        {
            // Lower-casing lets "Male" or "MALE" match the cases below. A missing value logs a
            // warning and an unrecognised one logs an error; both fall through to CommonUnknown,
            // statically imported from QuickTranslate.
            var gender = _enumeratorService?.EnumeratorInfo?.Gender?.ToLower();
            if (string.IsNullOrEmpty(gender))
            {
                Log.Warning("No gender listed");
            }
            else switch (gender)
            {
                case "male":
                    return Translate.GetTranslation("common.male", "Male", null, true);
                case "female":
                    return Translate.GetTranslation("common.female", "Female", null, true);
                default:
                    Log.Error("Unknwon Gender: " + gender);
                    break;
            }
            return CommonUnknown;
        }

        private string GetRoles()
        {
            var strBuilder = new StringBuilder();
            var roles = _enumeratorService?.EnumeratorInfo?.Roles;
            // With no roles the label reads the translated "None" rather than staying blank.
            if (roles == null || roles.Count <= 0)
            {
                Log.Warning("User " + _enumeratorService?.EnumeratorInfo?.Email + " (" + _enumeratorService?.EnumeratorInfo?.UserId + ") has no assigned roles");
                return Translate.GetTranslation("common.none", "None", null, true);
            }
            foreach (var role in roles)
            {
                string roleToAdd = null;
                // Null roles are mapped to an empty string, land in the default branch and are
                // skipped.
                switch (role ?? System.String.Empty)
                {
                    case "Interviewer":
                        roleToAdd = Translate.GetTranslation("login.profile_operator", "Operator", null, true);
                        break;
                    case "Interview Supervisor":
                        roleToAdd = Translate.GetTranslation("login.profile_supervisor", "Supervisor", null, true);
                        break;
                    case "Interview Manager":
                        roleToAdd = Translate.GetTranslation("login.profile_manager", "Manager", null, true);
                        break;
                    default:
                        Log.Info("Undefined role " + role + ", not adding to the list");
                        roleToAdd = null;
                        break;
                }
                // The separator goes only between kept entries. With roles "Interviewer", "Admin"
                // and "Interview Manager" and no translations loaded, this gives "Operator /
                // Manager", and "Admin" is only logged. If every role is unrecognised, the result
                // is an empty string, not "None".
                if (!string.IsNullOrEmpty(roleToAdd))
                {
                    if (strBuilder.Length > 0) strBuilder.Append(" / ");
                    strBuilder.Append(roleToAdd);
                }
            }
            return strBuilder.ToString();
        }

        private async Task LoadUserLanguagesAsync()
        {
            // The proficiency list is built only after the app service's language load has
            // completed.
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

            // A null or empty result leaves the previous UserLanguages value in place. The
            // assignment is posted to the UI thread because this method runs off it.
            if (userLanguages != null && userLanguages.Count > 0)
            {
                ThreadHelper.RunOnUiThread(() => UserLanguages = userLanguages);
            }
        }

        private IList<ILanguageProficiency> LoadLanguagesAssignedTeam()
        {
            // Each team language is converted with GetLanguageProficiencyModel. A null Languages
            // collection gives null, which is logged here and ignored by the caller.
            var languages = _enumeratorService?.EnumeratorInfo?.Languages?.Select(l => l.GetLanguageProficiencyModel()).ToList<ILanguageProficiency>();
            if (languages == null || languages.Count <= 0)
            {
                Log.Warning("User assigned a team but no valid languages sent in EnumeratorInfo.Languages");
            }
            return languages;
        }

        private IList<ILanguageProficiency> LoadLanguagesNotAssignedTeam()
        {
            // Same conversion as the team case, but it reads AppLanguages for users without
            // accounts.
            var languages = _enumeratorService?.EnumeratorInfo?.AppLanguages?.Select(al => al.GetLanguageProficiencyModel()).ToList<ILanguageProficiency>();
            if (languages == null || languages.Count <= 0)
            {
                Log.Warning("User not assigned a team and no valid languages sent in EnumeratorInfo.AppLanguages");
            }
            return languages;
        }

        private void ChangeLanguageAction()
        {
            // Same body-swap pattern as OnBackButton, but it goes forward to the settings
            // change-language view.
            var view = _viewFactory.GetView<SettingsChangeLanguageViewModel>();
            PageController.LoadBody(view);
        }
    }
}
