/*
 * Keeps app-level interviewer state on top of key-value storage, embedded resources and REST
 * requests. Appointment and callback counts are refreshed into storage, and a message goes out
 * when either changes. Country codes are read once from an embedded JSON file and cached in
 * memory. Survey languages come from the network, with an embedded file as fallback. Enumerator
 * info is fetched, patched with forced config flags, and handed to the enumerator service. Debug
 * settings are stored as one object under a single storage key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeRia.Core;
using GarmeRia.Core.Models;
using GarmeRia.Device.Services;
using GarmeRia.FileSystem.Common;
using GarmeRia.KeyValueStorage.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.NewtonSoft;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.AuthenticationEmail.Network;
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Network;
using CATI.Core.Storage;

namespace CATI.Core.Services
{
	public class InterviewerAppService
	{
		public static readonly string KEY_DEBUG_SETTINGS = "CatiDebugSettings";
		public static readonly bool DEBUG_DEFAULT = false;
		public static readonly int THROTTLE_COUNT_DEFULT = 3;

		/// <summary>
		/// Storage keys shared by the count readers, the updater and ClearUserDataAsync.
		/// </summary>
		const string SAVED_CALLBACK_COUNT = "SavedCallBackCount";
		const string SAVED_APPOINTMENT_COUNT = "SavedAppointmentCount";

		const string EMBEDED_COUNTY_CODE_PATH = "CATI.Core.Resources.Embeded.Countries.countrycodes.json";
		const string EMBEDED_SURVEY_LANGUAGES_PATH = "GarmeRia.Package.Survey.Resources.Embeded.survey-languages.json";


		readonly IDeviceInfo _deviceInfo;
		readonly IFileSystemMobile _fileSystem;
		readonly IKeyValueStorage _keyValueStorage;
		readonly IMessagingService _messagingService;
		readonly IRestService _restService;
		readonly INetworkSettings _networkSettings;
		readonly AppDatabase _appDatabase;
		readonly ReConnectService _callBackService;
		readonly EnumeratorService _enumeratorService;

		IList<CountryCodeInfo> _countryCodes;

		public InterviewerAppService(IDeviceInfo deviceInfo,
		                             IFileSystemMobile fileSystem,
		                             IKeyValueStorage keyValueStorage,
		                             IMessagingService messagingService,
		                             IRestService restService,
		                             INetworkSettings networkSettings,
		                             AppDatabase appDatabase,
		                             ReConnectService callBackService,
		                             EnumeratorService enumeratorService)
		{
			_deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
			_fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
			_keyValueStorage = keyValueStorage ?? throw new ArgumentNullException(nameof(keyValueStorage));
			_messagingService = messagingService ?? throw new ArgumentNullException(nameof(messagingService));
			_restService = restService ?? throw new ArgumentNullException(nameof(restService));
			_networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
			_appDatabase = appDatabase ?? throw new ArgumentException(nameof(appDatabase));
			_callBackService = callBackService ?? throw new ArgumentNullException(nameof(callBackService));
			_enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
		}

		public async Task ClearUserDataAsync()
		{
			await Task.Delay(0);
			_keyValueStorage.ClearKey(SAVED_APPOINTMENT_COUNT);
			_keyValueStorage.ClearKey(SAVED_CALLBACK_COUNT);
		}

		/// <summary>
		/// Returns 0 when no count has been stored yet.
		/// </summary>
		public int GetLastKnowAppointmentCount() => _keyValueStorage.GetInt(SAVED_APPOINTMENT_COUNT, 0).Value;

		public int GetLastKnownCallBackCount() => _keyValueStorage.GetInt(SAVED_CALLBACK_COUNT, 0).Value;

		public async Task UpdateCallBackCountAsync()
		{
			try
			{
				var utcNow = DateTime.UtcNow;
				var localNow = utcNow.ToLocalTime();
				// The window runs from local midnight today, converted to UTC, to ten minutes past
				// now. For example, at 08:00 local time in a UTC+2 zone (06:00 UTC), it spans
				// 22:00 UTC of the previous day to 06:10 UTC.
				var startWindow = new DateTime(localNow.Year, localNow.Month, localNow.Day, 0, 0, 0, DateTimeKind.Local).ToUniversalTime();
				var endWindow = utcNow.AddMinutes(10);

				// The -1 default means that on a first run any non-negative fetched count differs
				// from the stored value, so a notification is sent.
				var oldApptCount = _keyValueStorage.GetInt(SAVED_APPOINTMENT_COUNT, -1).Value;
				var newApptCount = await _callBackService.GetAppointmentsInbetweenAsync(startWindow, endWindow);

				// The appointment count is stored before callbacks are fetched. If the callback
				// fetch fails, the stored appointment count is already updated.
				_keyValueStorage.PutInt(SAVED_APPOINTMENT_COUNT, newApptCount);

				var oldCbCount = _keyValueStorage.GetInt(SAVED_CALLBACK_COUNT, -1).Value;
				var newCbCount = await _callBackService.GetCallBacksInbetweenAsync(startWindow, endWindow);

				_keyValueStorage.PutInt(SAVED_CALLBACK_COUNT, newCbCount);

				var hasChanges = oldApptCount != newApptCount || oldCbCount != newCbCount;

				// Listeners are notified only when at least one of the two counts moved.
				if (hasChanges)
				{
					_messagingService.Send(new AppCallBackMessage(AppCallBackMessageType.NotifyAs));
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed, so callers never see a failure from this
				// method.
				Log.Error("Error while trying to update the appointment and call back count.", ex);
			}
		}

		public async Task<CountryCodeInfo> GetCountryCodeAsync(string countryId)
		{
			// Returns null for a null or empty id, or when no entry's ShortName matches
			// case-insensitively. Entries with a null ShortName never match.
			CountryCodeInfo rv = null;
			if (!string.IsNullOrEmpty(countryId))
			{
				var countryCodes = await GetCountryCodesAsync();
				if (countryCodes != null)
				{
					rv = countryCodes.FirstOrDefault(cc => cc.ShortName?.Equals(countryId, StringComparison.InvariantCultureIgnoreCase) ?? false);
				}
			}

			return rv;
		}

		public async Task<IList<CountryCodeInfo>> GetCountryCodesAsync()
		{
			// The cache is filled only when the resource yields a non-empty list. Otherwise the
			// field stays null, the resource is read again on the next call, and null is returned.
			if (_countryCodes == null)
			{
				var countryCodeResource = await _fileSystem.ReadEmbededResourceAsync(EMBEDED_COUNTY_CODE_PATH);
				var countryCodes = JsonSerializer.Deserialize<List<CountryCodeInfo>>(countryCodeResource);

				if (countryCodes != null && countryCodes.Count() > 0)
				{
					// Sorts by Name. Null entries and entries without a name are ordered as if
					// named "zzz".
					_countryCodes = countryCodes.OrderBy(ccs => ccs?.Name ?? "zzz").Select(x => x).ToList();
				}
			}

			return _countryCodes;
		}

		public async Task<IList<SurveyLanguage>> LoadLanguagesAsync()
		{
			// Tries the network first. An unsuccessful response or an empty or missing language
			// list falls through to the embedded JSON.
			var response = await new RequestSurveyLanguage(true).DoRequestAsync(_restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);
			if (response.IsSuccess())
			{
				if (response.SurveyLanguages?.Any() == true)
				{
					return response.SurveyLanguages;
				}
			}

			var embededResourceJson = await _fileSystem.ReadEmbededResourceAsync(EMBEDED_SURVEY_LANGUAGES_PATH);
			return JsonSerializer.Deserialize<IList<SurveyLanguage>>(embededResourceJson);
		}

		public async Task<ResponseGetEnumeratorInfo> GetEnumeratorInfoNetworkUpdateAsync()
		{
			// Get profile info from network
			var newEnumeratorResponse = await new RequestGetEnumeratorInfo().DoRequestAsync(_restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);
			// Config overrides are applied only on success and only ever turn flags on. The
			// response is returned either way, so callers must check IsSuccess themselves.
			if (newEnumeratorResponse.IsSuccess())
			{
				if (CatiApp.Config.ForceProfileInfo)
				{
					newEnumeratorResponse.NeedGatherInfo = true;
				}

				if (CatiApp.Config.ForceNda)
				{
					newEnumeratorResponse.NeedsNda = true;
				}

				if (CatiApp.Config.ForceVisibleBilling)
				{
					newEnumeratorResponse.CanSeeBilling = true;
				}

				// The patched response, including forced flags, is what the enumerator service
				// receives.
				var enumeratorInfo = newEnumeratorResponse.CreateEnumeratorInfo();
				_enumeratorService.SetEnumeratorInfo(enumeratorInfo);
			}

			return newEnumeratorResponse;
		}

		public void ClearCatiDebugSettings()
		{
			_keyValueStorage.ClearKey(KEY_DEBUG_SETTINGS);
		}

		/// <summary>
		/// Builds defaults from the static constants. GetCatiDebugSettings uses this method when
		/// nothing is stored.
		/// </summary>
		public static AppConfig CreateDefaultConfigValue()
		{
			return new AppConfig { Debug = DEBUG_DEFAULT, ThrottlePollCount = THROTTLE_COUNT_DEFULT, TranslatorFlag = AppConsts.DEBUG_TRANSLATE_FLAGS_DEFAULT };
		}

		public AppConfig GetCatiDebugSettings()
		{
			// When nothing is stored, fresh defaults are returned but not saved.
			var appConfig = _keyValueStorage.GetObject<AppConfig>(KEY_DEBUG_SETTINGS, null);
			if (appConfig == null)
			{
				appConfig = CreateDefaultConfigValue();
			}
			return appConfig;
		}

		public void SaveCatiDebugSettings(AppConfig debugSettings)
		{
			// Overwrites the whole stored object under the single debug key.
			_keyValueStorage.PutObject(KEY_DEBUG_SETTINGS, debugSettings);
		}
	}
}
