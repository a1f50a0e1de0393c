/*
 * Keeps the loaded language and its translations in memory on top of a SQLite-backed
 * TranslationDatabase, and refreshes that database from the server. LoadAsync opens the database
 * from the preloaded default set by SetPreloadedDefault. It then restores the last saved language
 * through SetLanguageAsync, which fills _currentLanguage and _currentTranslations.
 * RequestUpdatedDataAsync runs the REST languages call and the gRPC localizations call together.
 * On success, UpdateDataAsync writes both into the tables, patches the in-memory map for the
 * loaded culture and records the update time. Lookups such as GetTranslation and
 * GetTranslationJson read only the in-memory state.
 */
using Google.Protobuf;
using GarmeRia.Core;
using GarmeRia.FileSystem.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.NewtonSoft;
using GarmeRia.Package.Translator;
using GarmeRia.Package.TranslatorFamilyLocalizations.Storage;
using GarmeRia.Package.TranslatorFamilyLocalizations.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GarmeRia.Package.TranslatorFamilyLocalizations.Services
{
  /// <summary>
  /// Is a top level helper class around ITranslator to help creat a standard way to 
  /// upadte the managed data.
  /// </summary>
  public class TranslatorFamilyLocalizations : ITranslator
  {
    /// <summary>
    /// Tells LoadDatabaseAsync how to read the preloaded default file.
    /// </summary>
    public enum SourceFileType
    {
      UNKNOWN = 0,
      TEXT_JSON,
      BINARY_SQLITE
    }

    /// <summary>
    /// The file name to use when writing output the current data
    /// </summary>
    public const string SAVE_FILE_NAME = "translatorFamilyLocalizations.json";

    private readonly IFileSystemMobile _fileSystem;
    private readonly TranslationDatabase _database;
    /// <summary>
    /// Set by SetPreloadedDefault; if that was never called, LoadAsync passes null and UNKNOWN.
    /// </summary>
    private string _defaultEmbededPath;
    private SourceFileType _defaultFileType;

    public TranslatorFamilyLocalizations(
      IFileSystemMobile fileSystem,
      TranslationDatabase database)
    {
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
      _database = database ?? throw new ArgumentNullException(nameof(database));
    }

    public void SetPreloadedDefault(string embededPath, SourceFileType fileType)
    {
      _defaultEmbededPath = embededPath;
      _defaultFileType = fileType;
    }

    /// <summary>
    /// Returns false if the database fails to load. Otherwise it returns true only when the saved
    /// language could be set, since IsReady needs both a language and a translation map.
    /// </summary>
    public async Task<bool> LoadAsync()
    {
      if (await _database.LoadDatabaseAsync(_defaultEmbededPath, _defaultFileType))
      {
        var savedLanguage = _database.GetLanguageKey();
        await SetLanguageAsync(savedLanguage);
        return IsReady();
      }
      return false;
    }

    /// <summary>
    /// Maps a culture to a supported culture string, first by an exact case-insensitive match and
    /// then by the part before the first hyphen. With only "pt" supported, "pt-BR" resolves to
    /// "pt"; an unknown or empty culture gives null.
    /// </summary>
    private string GetLanguageKey(string culture)
    {
      if (string.IsNullOrEmpty(culture))
        return null;
      var cultureLower = culture.ToLower();
      var all = GetSupportedLanguages();
      var lang = all.FirstOrDefault(r => cultureLower.Equals(r.Culture, StringComparison.OrdinalIgnoreCase));
      if (lang == null && culture.Contains("-"))
      {
        var breakAppart = culture.Split('-');
        lang = all.FirstOrDefault(r => breakAppart[0].Equals(r.Culture, StringComparison.OrdinalIgnoreCase));
      }
      return lang?.Culture;
    }

    /// <summary>
    /// Check this culture can be translated with the current or backup localizations
    /// </summary>
    public bool HasTranslationsForCulture(string culture)
    {
      if (string.IsNullOrEmpty(culture))
        return false;
      return !string.IsNullOrEmpty(GetLanguageKey(culture));
    }

    /// <summary>
    /// Calls the endpoint to get back the latest ITranslator data we should use.  Chreceds
    /// that all is working (smae for all networks) and then will use the result to update the state
    /// locally (local cache.)
    /// <para>
    /// If this is the first time this has been asked for it will call with run with 'fullRefresh'
    /// </para>
    /// </summary>
    public async Task<Response> RequestUpdatedDataAsync(
      IRestService restService,
      IGrpcService grpcService,
      INetworkSettings networkSettings,
      bool fullRefresh = false)
    {
      // Captured before either request starts and then stored as the last update time, so the next
      // incremental request asks from this moment rather than from when the writes finished.
      var updateStarted = DateTime.UtcNow;
      // Started without await so the REST and gRPC calls run at the same time; both are awaited
      // together below.
      var supportedLanguages = UpdateLanguagesAsync(restService, networkSettings);
      var lastUpdated = _database.GetLastUpdatedTime();
      // A full refresh sends no since date, which also makes cache false.
      var familyLocalizations = UpdateTranslationsAsync(
          grpcService, networkSettings, fullRefresh ? null : lastUpdated);
      
      await Task.WhenAll(supportedLanguages, familyLocalizations);

      // Data is stored only when both calls succeed. Otherwise a languages failure without a
      // network exception is returned first, then any localizations failure. The remaining case,
      // where languages failed with a network exception while localizations succeeded, ends in a
      // 500 response.
      if (supportedLanguages.Result.IsSuccess() && familyLocalizations.Result.IsSuccess())
      {
        await UpdateDataAsync(
          supportedLanguages.Result.List,
          familyLocalizations.Result.Resources,
          updateStarted);
        return new Response() { HttpCode = 200 };
      }
      else if (
        !supportedLanguages.Result.IsSuccess()
        && supportedLanguages.Result.NetworkEx == null)
      {
        Log.Warning($"supportedLanguages {Network.RequestSupportedLanguages.PATH} failed");
        return supportedLanguages.Result;
      }
      else if (!familyLocalizations.Result.IsSuccess())
      {
        Log.Warning($"familyLolcalizations {Network.RequestFamilyLocalizations.PATH} failed");
        return familyLocalizations.Result;
      }

      return new Response() { HttpCode = 500 };
    }

    private Task<Network.ResponseSupportedLanguages> UpdateLanguagesAsync(
      IRestService restService,
      INetworkSettings networkSettings)
    {
      return new Network.RequestSupportedLanguages(networkSettings).DoRequestAsync(
        restService,
        networkSettings.ApiEndpoint,
        networkSettings.AuthProvider);
    }

    private async Task<Network.ResponseFamilyLocalizations> UpdateTranslationsAsync(
      IGrpcService grpcService,
      INetworkSettings networkSettings,
      DateTime? lastUpdated = null)
    {
      // cache is true only for incremental requests, that is when a last update time exists.
      return await new Network.RequestFamilyLocalizations(
          networkSettings?.ApplicationKey, lastUpdated, lastUpdated != null)
        .GetFamilyLocalizationsAsync(
          grpcService,
          networkSettings.gRPCEndpoint,
          networkSettings.AuthProvider
      ) ;
    }

    private async Task UpdateDataAsync(
      System.Collections.Generic.List<Language> supported,
      System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> translations,
      DateTime updatedTime)
    {

      foreach (var language in supported)
      {
        // LanguageRecord copies the language so that its culture becomes the primary key.
        var rec = new LanguageRecord(language);
        await _database.LanguageTable.InsertAsync(rec, true);
      }
      // The cached list is read again, so the languages just stored can be chosen at once.
      _supported = null;
      foreach (var culture in translations.Keys)
      {
        // An exact, case-sensitive comparison with the loaded culture decides whether the
        // in-memory map is patched too.
        var inCurrentCulture = _currentLanguage?.Culture?.Equals(culture) == true;
        var cultureSet = translations[culture];
        foreach (var key in cultureSet.Keys)
        {
          // Keys arrive as group.key, so "menu.title" gives group "menu" and key "title"; each key
          // needs at least one dot for index 1 to exist.
          var groupAndKey = key.Split('.');
          var translation = cultureSet[key];
          // An existing row is looked up first, so a culture/group/key triple is updated in place
          // rather than stored twice.
          var record = await _database.GetTranslationRecord(culture, groupAndKey[0], groupAndKey[1]);
          if (record == null)
          {
            record = new TranslationRecord()
            {
              Culture = culture,
              Group = groupAndKey[0],
              Key = groupAndKey[1],
              Translation = translation
            };
            await _database.TranslationTable.InsertAsync(record, true);
          }
          else
          {
            record.Translation = translation;
            await _database.TranslationTable.UpdateAsync(record);
          }

          if (inCurrentCulture)
          {
            // Remove then Add replaces the value; clearing _translationJson makes
            // GetTranslationJson serialize the updated map again.
            if (_currentTranslations.ContainsKey(key))
              _currentTranslations.Remove(key);
            _currentTranslations.Add(key, translation);
            _translationJson = null;
          }
        }
      }
      // Recorded only after all writes, so a failure partway keeps the previous time and the next
      // incremental request covers the same range again.
      _database.SetLastUpdateTime(updatedTime);
    }

    /// <summary>
    /// Returns all the current data from the localization in .
    /// </summary>
    public System.Collections.Generic.Dictionary<string, string> AllTranslations()
    {
      // Returns a copy, so callers can change it without touching the loaded map; before any
      // language is set the result is empty.
      if (_currentTranslations != null)
        return new System.Collections.Generic.Dictionary<string, string>(_currentTranslations);
      return new System.Collections.Generic.Dictionary<string, string>();
    }    

    /// <summary>
    /// Export the current ITranslator  data asynchronously.
    /// </summary>
    /// <param name="folderPath">The dirctiony we should write this teo</param>
    /// <param name="fileName">The name of the file we should use -- SAVE_FILE_NAME standard)</param>
    /// <returns>The file name returned by IFileSysteMobile we successfully wrote to</returns>
    public async Task<bool> ExportTranslationDataAsync(string folderPath, string fileName)
    {
      string path;
      try
      {
        // Any failure while reading, serializing or writing is logged and reported as false.
        var data = await _database.GetDataAsObjectAsync();
        string text = JsonSerializer.SerializeToString(data);
        path = await _fileSystem.WriteFileAsync(folderPath, fileName, text);
      }
      catch (Exception ex)
      {
        path = null;
        Log.Error($"Error while trying to export the currentg data structure", ex);
      }
      return !string.IsNullOrEmpty(path);
    }

    public string GetLoadedCulture()
    {
      return _currentLanguage?.Culture;
    }

    public Language GetLoadedLanguage()
    {
      return _currentLanguage;
    }

    public LanguageDirection GetLoadedLanguageDirection()
    {
      if (_currentLanguage == null)
        return default(LanguageDirection);
      // Only lowercase "rtl" and "ltr" match; any other value is logged and treated as left to
      // right.
      switch (_currentLanguage?.FlowDirection)
      {
        case "rtl": return LanguageDirection.RightToLeft;
        case "ltr": return LanguageDirection.LeftToRight;
      }
      Log.Error($"No match for {_currentLanguage?.FlowDirection}, assuming LeftToRight");
      return LanguageDirection.LeftToRight;
    }

    /// <summary>
    /// Return all the supported languages found in the look up table
    /// </summary>
    public System.Collections.Generic.List<Language> GetSupportedLanguages()
    {
      // Filled on first use, and again after an update has stored the server's languages.
      if (_supported == null)
        _supported = _database
          .LanguageTable
          .AllRecords()
          .Select(lr => new Language(lr)).ToList();
      return _supported;
    }

    /// <summary>
    /// Return the translation string from the current look up table(local cache)
    /// </summary>
    public string GetTranslation(string key)
    {
      if (HasTranslation(key))
      {
        // The value is cleaned before it is returned, so "&nbsp;Hello " becomes "Hello". A value
        // that ends up empty is logged and yields null, the same as a missing key.
        var value = _currentTranslations[key];
        value = value.Replace("&nbsp;", " ");
        value = value.Trim();
        if (!string.IsNullOrEmpty(value))
          return value;
        Log.Warning($"TranslatorFamilyLocalizations: GetTranslation optimized string {key} to noting in the language {_currentLanguage?.Culture ?? "<<empty>>"}");
      }
      return null;
    }

    private System.Collections.Generic.IDictionary<string, string> GetTranslationDictionary(string culture)
    {
      // The culture is resolved to its supported form first, so "pt-BR" may read the "pt" rows;
      // when two rows share a group and key, the later one wins.
      var langKey = GetLanguageKey(culture);
      var all = _database.TranslationTable.Query("select * from translations where culture = ?", langKey);
      System.Collections.Generic.IDictionary<string, string> translations = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
      object locker = new object();
      foreach (var tr in all)
      {
        lock (locker)
        {
          translations[tr.GroupAndKey] = tr.Translation;
        }
      }
      return translations;
    }

    public string GetTranslationJson()
    {
      // The serialized map is built lazily and cached until SetLanguageAsync or an update clears
      // it.
      if (string.IsNullOrEmpty(_translationJson) && _currentTranslations != null)
        _translationJson = JsonSerializer.SerializeToString(_currentTranslations);
      return _translationJson;
    }

    public string GetTranslationJson(string culture)
    {
      var langKey = GetLanguageKey(culture);
      if (string.IsNullOrEmpty(langKey))
      {
        Log.Error("Can't run GetTranslationJson because culture " + culture + " doesn't have a langKey");
        return null;
      }
      // When the requested culture resolves to the loaded one, the cached JSON is reused instead
      // of querying the database.
      var currentLangKey = GetLanguageKey(_currentLanguage?.Culture);
      if (!string.IsNullOrEmpty(currentLangKey) && langKey.Equals(currentLangKey))
        return GetTranslationJson();
      return JsonSerializer.SerializeToString(GetTranslationDictionary(langKey));
    }

    public bool HasTranslation(string key)
    {
      // False before any language has been set.
      return _currentTranslations?.ContainsKey(key) ?? false;
    }

    public bool IsReady()
    {
      return _currentTranslations != null && _currentLanguage != null;
    }

    public async Task<bool> SetLanguageAsync(string culture)
    {
      // Both the culture and the stored record lookup go through GetLanguageKey, so a regional
      // culture can select its base language.
      var langKey = GetLanguageKey(culture);
      if (langKey == null)
      {
        Log.Error($"No matching language for {culture}");
        return false;
      }
      var all = await _database.LanguageTable.AllRecordsAsync();
      var lang = all.FirstOrDefault(r => langKey.Equals(r.Culture, StringComparison.OrdinalIgnoreCase));
      if (lang != null)
      {
        _currentLanguage = lang;
        _currentTranslations = GetTranslationDictionary(culture);
        _translationJson = null;
        // The culture is saved as passed in, not the resolved key, and LoadAsync resolves it again
        // on the next start.
        _database.SetLanguageKey(culture);
      }
      // Returns false when no stored record matches, leaving the previous language loaded.
      return lang != null;
    }

    /// <summary>
    /// Translations of the loaded culture keyed by group.key; null until SetLanguageAsync succeeds.
    /// </summary>
    private System.Collections.Generic.IDictionary<string, string> _currentTranslations;
    private Language _currentLanguage;
    /// <summary>
    /// Cached JSON of _currentTranslations; null means it must be rebuilt.
    /// </summary>
    private string _translationJson;
    private System.Collections.Generic.List<Language> _supported;
  }
}
