/*
 * Keeps the app's translations in a relational database file inside the storage folder. The file
 * holds supported languages, translation rows indexed by culture, group and key, and key-value
 * settings for the schema version, last update time and current culture. LoadDatabaseAsync must
 * run first. It opens the existing file; if the file is missing or cannot be opened, it rebuilds
 * it from an embedded JSON or SQLite resource, then caches the three table handles. The connection
 * sits in a static field shared by every instance, while table handles belong to each instance.
 * GetDataAsObjectAsync turns the stored rows back into a single TranslationData object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeRia.Core;
using GarmeRia.Database.Relational;
using GarmeRia.Database.RelationalSqLite;
using GarmeRia.FileSystem.Common;
using GarmeRia.NewtonSoft;
using GarmeRia.Package.Translator;
using GarmeRia.Package.TranslatorFamilyLocalizations.Models;
using static GarmeRia.Package.TranslatorFamilyLocalizations.Services.TranslatorFamilyLocalizations;

namespace GarmeRia.Package.TranslatorFamilyLocalizations.Storage;

public class TranslationDatabase
{
    private const string DB_NAME = "Translation.db";

    /// <summary>
    /// Key-value row holding the schema version; VERSION is written when a database is created and
    /// compared when one is opened.
    /// </summary>
    private const string KEY_VERSION = "dbVersion";
    private const int VERSION = 1;

    /// <summary>
    /// Key-value keys for the last update timestamp and the selected culture.
    /// </summary>
    private const string KEY_UPDATED = "updated";
    private const string KEY_CURRENT_CULTURE = "current_culture";

    private readonly IFileSystemMobile _fileSystem;
    private readonly IDatabaseRelationalFactory _dbFactory;
    private readonly FolderPaths _folderPaths;

    /// <summary>
    /// Per-instance table handles, set by LoadDatabaseAsync or fetched lazily by the properties
    /// below from the shared connection.
    /// </summary>
    private IRelationalDatabaseTable<LanguageRecord> _languageTable;
    private IRelationalDatabaseTable<KeyValueSql> _keyValue;
    private IRelationalDatabaseTable<TranslationRecord> _translationTable;

    /// <summary>
    /// Static, so a connection loaded through any TranslationDatabase instance serves all of them.
    /// </summary>
    private static IDatabaseRelational _db = null;
    private static readonly object _dbLock = new object();

    public TranslationDatabase(IFileSystemMobile fileSystem, IDatabaseRelationalFactory dbFactory)
    {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _dbFactory = dbFactory ?? throw new ArgumentNullException(nameof(dbFactory));
        // FolderPaths is process-wide, so its paths come from whichever file system reached it
        // first.
        _folderPaths = FolderPaths.Get(_fileSystem);
    }

    #region Properties

    /// <summary>
    /// Lazily fetches the table from the shared connection; when no database has been loaded it
    /// logs and returns null, so a caller using the result before a load gets a
    /// NullReferenceException.
    /// </summary>
    public IRelationalDatabaseTable<LanguageRecord> LanguageTable
    {
        get
        {
            if (_languageTable == null)
            {
                if (_db != null)
                {
                    _languageTable = _db.GetTable<LanguageRecord>();
                }
                else
                {
                    Log.Critical("_db is not loaded yet, have you called LoadDatabaseAsync?");
                }
            }
            return _languageTable;
        }
    }

    /// <summary>
    /// Same lazy pattern as LanguageTable, for the key-value settings rows.
    /// </summary>
    public IRelationalDatabaseTable<KeyValueSql> KeyValueTable
    {
        get
        {
            if (_keyValue == null)
            {
                if (_db != null)
                {
                    _keyValue = _db.GetTable<KeyValueSql>();
                }
                else
                {
                    Log.Critical("_db is not loaded yet, have you called LoadDatabaseAsync?");
                }
            }
            return _keyValue;
        }
    }

    public IRelationalDatabaseTable<TranslationRecord> TranslationTable
    {
        get
        {
            if (_translationTable == null)
            {
                if (_db != null)
                {
                    _translationTable = _db.GetTable<TranslationRecord>();
                }
                else
                {
                    Log.Critical("_db is not loaded yet, have you called LoadDatabaseAsync?");
                }
            }
            return _translationTable;
        }
    }
    #endregion

    #region Methods for KeyValue

    /// <summary>
    /// Falls back to "en" both when no culture row exists and when the lookup returns null; needs a
    /// loaded database, since KeyValueTable is null otherwise.
    /// </summary>
    public string GetLanguageKey()
    {
        if (KeyValueTable.HasValue(KEY_CURRENT_CULTURE))
        {
            KeyValueSql kv = KeyValueTable.Get(KEY_CURRENT_CULTURE);
            if(kv == null)
            {
                Log.Error("Unable to get the current_culture defaulting to English");
                return "en";
            }
            return kv.Value;
        }
        return "en";
    }

    public void SetLanguageKey(string key)
    {
        KeyValueSql kv = new KeyValueSql()
        {
            Key = KEY_CURRENT_CULTURE,
            Value = key
        };

        KeyValueTable.Insert(kv, true);
    }

    /// <summary>
    /// Returns null when no timestamp has been stored, which GetDataAsObjectAsync turns into
    /// default(DateTime).
    /// </summary>
    public DateTime? GetLastUpdatedTime()
    {
        if (KeyValueTable.HasValue(KEY_UPDATED))
        {
            KeyValueSql kv = KeyValueTable.Get(KEY_UPDATED);
            if (kv == null)
            {
                Log.Error("Unable to get the current_culture defaulting to beginning of time");
                return null;
            }
            // The value was written with the current culture's default format, so parsing it under
            // a different culture can misread the value or throw FormatException.
            return DateTime.Parse(kv.Value);
        }

        return null;
    }

    /// <summary>
    /// ToString() keeps whole seconds only, so a time of 12:30:45.678 reads back as 12:30:45, and
    /// the DateTime Kind is not kept.
    /// </summary>
    public void SetLastUpdateTime(DateTime time)
    {
        KeyValueSql kv = new KeyValueSql()
        {
            Key = KEY_UPDATED,
            Value = time.ToString()
        };

        KeyValueTable.Insert(kv, true);
    }
    #endregion

    /// <summary>
    /// Returns true only when a connection ends up in _db; preloadEmbededPath and fileType are used
    /// only when the file must be rebuilt.
    /// </summary>
    public async Task<bool> LoadDatabaseAsync(string preloadEmbededPath, SourceFileType fileType)
    {
        // Because _db is static, if an earlier load set it and the file no longer exists, this
        // branch is skipped and the earlier connection is kept.
        if(_fileSystem.FileExists(_folderPaths.MainDir, DB_NAME))
        {
            //open database or delete and recreate database
            try
            {
                _db = await OpenDatabaseAsync();
            }
            catch(Exception ex)
            {
                Log.Error("Issue opening a database for TranslationDatabase even though the file already exists, recreating databse", ex);
                // Clearing the connection sends control into the rebuild branch below.
                _db = null; 
            }
        }

        //recreate the database
        if (_db == null)
        {
            //create the database
            Log.Info("Creating new database for TranslationDatabase, this is either because the database does not exist or was corrupted");
            DateTime start = DateTime.UtcNow;

            switch (fileType)
            {
                case GarmeRia.Package.TranslatorFamilyLocalizations.Services.TranslatorFamilyLocalizations.SourceFileType.TEXT_JSON:
                    _db = await CreateDatabaseFromJsonSourceAsync(preloadEmbededPath);
                    break;

                case GarmeRia.Package.TranslatorFamilyLocalizations.Services.TranslatorFamilyLocalizations.SourceFileType.BINARY_SQLITE:
                    _db = await CreateDatabaseFromSqLiteSourceAsync(preloadEmbededPath);
                    break;
                default:
                    // No connection is created here, so _db stays null and the method returns
                    // false.
                    Log.Critical($"No known source of {fileType}. Creating the database fresh and doing a massive download of data");
                    break;
            }
            // The timing is used only for the log line below.
            DateTime end = DateTime.UtcNow;
            TimeSpan elapse = end - start;
            Log.Info($"Database Load Time with {fileType} is {elapse}. Started at {start} and ended at {end}");
        }

        //after create check
        if (_db != null)
        {
            // Stores fresh handles on this instance, replacing any from an earlier load, so the
            // properties need not fetch them lazily.
            _keyValue = await _db.GetTableAsync<KeyValueSql>();
            _languageTable = await _db.GetTableAsync<LanguageRecord>();
            _translationTable = await _db.GetTableAsync<TranslationRecord>();
        }

        return _db != null;
    }
    
    /// <summary>
    /// Any failure here propagates to the caller, which treats it as a corrupt file. A missing
    /// version row or a non-numeric value throws, and both callers catch it and fall back.
    /// </summary>
    private async Task<IDatabaseRelational> OpenDatabaseAsync()
    {
        Log.Info($"Executing {nameof(TranslationDatabase)}.{nameof(OpenDatabaseAsync)}");
        IDatabaseRelational db = await _dbFactory.OpenDatabaseAsync(_folderPaths.MainDir, DB_NAME);
        
        //get the KeyValue table from the database
        IRelationalDatabaseTable<KeyValueSql> keyValueTable = await db.GetTableAsync<KeyValueSql>();
        
        //check the version, if different update the database
        KeyValueSql kvVersion = await keyValueTable.GetAsync(KEY_VERSION);
        int version = int.Parse(kvVersion.Value);
        // Only a stored version below 1 is upgraded and then rewritten to VERSION. For example,
        // "0" calls UpdateDatabaseAsync(0) and becomes "1", while "1" or higher is left untouched.
        if (version < 1)
        {
            await UpdateDatabaseAsync(version);
            kvVersion.Value = VERSION.ToString();
            await keyValueTable.UpdateAsync(kvVersion);
        }

        return db;
    }

    private async Task UpdateDatabaseAsync(int version)
    {
        //Nothing to do here yet. This is for future changes
        await Task.Delay(0);
    }

    /// <summary>
    /// Builds a brand-new file with the three tables and a version row; the caller fills in the
    /// content.
    /// </summary>
    private async Task<IDatabaseRelational> CreateDatabaseEmptyAsync()
    {
        Log.Info($"Executing {nameof(TranslationDatabase)}.{nameof(CreateDatabaseEmptyAsync)}()");

        //make sure the output directory for the database exists
        if (!_fileSystem.DirectoryExists(_folderPaths.MainDir))
        {
            await _fileSystem.CreateFolderPathAsync(_folderPaths.MainDir);
        }

        //if the database already exists delete it
        if (_fileSystem.FileExists(_folderPaths.MainDir, DB_NAME))
        {
            Log.Warning($"Deleting an existing {DB_NAME} database. Check previous logs to see if there was an updating exception");
            _fileSystem.FileDelete(_folderPaths.MainDir, DB_NAME);
        }

        //build the database
        IDatabaseRelationalBuilder builder = _dbFactory.GetRelationalBuilder();
        IDatabaseRelational db = builder.Build(_folderPaths.MainDir, DB_NAME);

        //default tables
        await db.CreateTableAsync<KeyValueSql>();
        await db.CreateTableAsync<LanguageRecord>();
        await db.CreateTableAsync<TranslationRecord>();

        //default values
        IRelationalDatabaseTable<KeyValueSql> keyValueTable = await db.GetTableAsync<KeyValueSql>();
        await keyValueTable.InsertAsync(new KeyValueSql() { Key = KEY_VERSION, Value = VERSION.ToString() }, true);

        //return the database in memory
        return db;
    }

    /// <summary>
    /// Copies the embedded database bytes over any existing file, then opens it through the same
    /// path as a normal load, which also runs the version check.
    /// </summary>
    private async Task<IDatabaseRelational> CreateDatabaseFromSqLiteSourceAsync(string preloadEmbededPath)
    {
        Log.Info($"Executing {nameof(TranslationDatabase)}.{nameof(CreateDatabaseFromSqLiteSourceAsync)}({preloadEmbededPath})");
        
        //make sure the output directory for the database exists
        if (!_fileSystem.DirectoryExists(_folderPaths.MainDir))
        {
            await _fileSystem.CreateFolderPathAsync(_folderPaths.MainDir);
        }

        //if the database already exists delete it
        if (_fileSystem.FileExists(_folderPaths.MainDir, DB_NAME))
        {
            Log.Warning($"Deleting an existing {DB_NAME} database. Check previous logs to see if there was an updating exception");
            _fileSystem.FileDelete(_folderPaths.MainDir, DB_NAME);
        }

        // The whole resource is read into memory before it is written out.
        byte[] sqliteData = await _fileSystem.ReadEmbededResourceAsync(preloadEmbededPath);
        await _fileSystem.WriteFileAsync(_folderPaths.MainDir, DB_NAME, sqliteData);

        IDatabaseRelational db = null;
        try
        {
            db = await OpenDatabaseAsync();
            IRelationalDatabaseTable<KeyValueSql> keyValue = await db.GetTableAsync<KeyValueSql>(true);
            await db.GetTableAsync<LanguageRecord>(true);
            await db.GetTableAsync<TranslationRecord>(true);


            // Writes the version row after the open, setting it to VERSION in the copied file.
            await keyValue.InsertAsync(new KeyValueSql() { Key = KEY_VERSION, Value = VERSION.ToString() }, true);
        }
        catch (Exception ex)
        {
            // On failure the copied file stays on disk and null is returned, so LoadDatabaseAsync
            // reports false and the next load tries to open that file again.
            Log.Error("Issue opening a database for TranslationDatabase even though the file already exists, recreating databse", ex);
            db = null;
        }

        return db;
    }

    /// <summary>
    /// Builds an empty database and fills it from bundled JSON; a failed fill deletes the file and
    /// returns null.
    /// </summary>
    private async Task<IDatabaseRelational> CreateDatabaseFromJsonSourceAsync(string preloadEmbededPath)
    { 
        //create an empty database
        IDatabaseRelational db = await CreateDatabaseEmptyAsync();

        // Deleting the partly filled file means the next LoadDatabaseAsync finds no file and
        // rebuilds, instead of opening incomplete data.
        if (!await PrefillDatabaseFromEmbededJsonFileAsync(db, preloadEmbededPath))
        {
            _fileSystem.FileDelete(_folderPaths.MainDir, DB_NAME);
            return null;
        }

        //return the created databse in memory
        return db;
    }

    /// <summary>
    /// Reading, deserializing and filling all run inside one try, so a missing resource, invalid
    /// JSON or a fill error each yield false instead of an exception.
    /// </summary>
    private async Task<bool> PrefillDatabaseFromEmbededJsonFileAsync(IDatabaseRelational db, string preloadEmbededPath)
    {
        try
        {
            byte[] jsonData = await _fileSystem.ReadEmbededResourceAsync(preloadEmbededPath);
            TranslationData tData = JsonSerializer.Deserialize<TranslationData>(jsonData);
            return await PrefillDatabaseAsync(db, tData);
        }
        catch (Exception ex)
        {
            Log.Critical($"Exception in {nameof(PrefillDatabaseFromEmbededJsonFileAsync)} while prefilling  " + DB_NAME, ex);
            return false;
        }
    }

    /// <summary>
    /// Writes languages first, then translations, then the update time and current culture. An
    /// exception stops partway and returns false, leaving earlier rows in place; the caller then
    /// deletes the file.
    /// </summary>
    private async Task<bool> PrefillDatabaseAsync(IDatabaseRelational db, TranslationData preloadedTranslations)
    {
        try
        {
            IRelationalDatabaseTable<LanguageRecord> supportedLangs = await db.GetTableAsync<LanguageRecord>(true);
            foreach (var l in preloadedTranslations.Supported)
            {
                var rec = new LanguageRecord(l);
                await supportedLangs.InsertAsync(rec, true);
            }

            IRelationalDatabaseTable<TranslationRecord> translations = await db.GetTableAsync<TranslationRecord>(true);
            foreach (var cuture in preloadedTranslations.Translations.Keys)
            {
                var cultureGroup = preloadedTranslations.Translations[cuture];
                foreach (var groupKey in cultureGroup.Keys)
                {
                    // The combined key is split on dots into group and key. For example,
                    // "menu.open" gives Group "menu" and Key "open"; "a.b.c" gives "a" and "b" and
                    // drops "c"; a key with no dot throws IndexOutOfRangeException, which aborts
                    // the whole fill.
                    string[] split = groupKey.Split('.');
                    var rec = new TranslationRecord()
                    {
                        Culture = cuture,
                        Group = split[0],
                        Key = split[1],
                        Translation = cultureGroup[groupKey]
                    };

                    await translations.InsertAsync(rec, true);
                }
            }

            IRelationalDatabaseTable<KeyValueSql> keyValue = await db.GetTableAsync<KeyValueSql>(true);
            // Stored with ToString() like SetLastUpdateTime, so GetLastUpdatedTime can parse
            // either source the same way.
            await keyValue.InsertAsync(new KeyValueSql() { Key = KEY_UPDATED, Value = preloadedTranslations.Updated.ToString() }, true);
            await keyValue.InsertAsync(new KeyValueSql() { Key = KEY_CURRENT_CULTURE, Value = preloadedTranslations.Current }, true);

            return true;
        }
        catch (Exception ex)
        {
            await Task.Delay(0);
            Log.Critical($"Exception in {nameof(PrefillDatabaseFromEmbededJsonFileAsync)} while prefilling  " + DB_NAME, ex);
            return false;
        }
    }

    /// <summary>
    /// Returns the first row matching all three values, or null when none match; a null result list
    /// is treated as empty.
    /// </summary>
    public async Task<TranslationRecord> GetTranslationRecord(string culture, string group, string key)
    {
        string query = "select * from translations where [Culture] = ? and [Group] = ? and[Key] = ?";
        var list = await TranslationTable.QueryAsync(query, culture, group, key);
        return (list??Enumerable.Empty<TranslationRecord>()).FirstOrDefault();
    }

    /// <summary>
    /// Languages are sorted by Culture, and each one's translations are sorted by GroupAndKey.
    /// Translation rows whose culture has no language record are left out. A repeated GroupAndKey
    /// within one culture, or a repeated language culture, makes Dictionary.Add throw
    /// ArgumentException.
    /// </summary>
    public async Task<TranslationData> GetDataAsObjectAsync()
    {
        //Supported
        var langRecords = await LanguageTable.AllRecordsAsync();
        langRecords = langRecords.OrderBy(lr => lr.Culture).ToList();

        //Translations
        IDictionary<string, IDictionary<string, string>> translations = new Dictionary<string, IDictionary<string, string>>();
        // All translation rows are loaded once and then scanned again for each language.
        var translationRecords = await TranslationTable.AllRecordsAsync();
        foreach (var lr in langRecords)
        {
            var rec = translationRecords.Where(tr => tr.Culture == lr.Culture).OrderBy(tr => tr.GroupAndKey);
            IDictionary<string, string> cultureDictionary = new Dictionary<string, string>();
            foreach(var t in rec)
            {
                cultureDictionary.Add(t.GroupAndKey, t.Translation);
            }

            translations.Add(lr.Culture, cultureDictionary);
        }

        // The update time and current culture come from the key-value table read synchronously
        // through the same cached handle.
        return new TranslationData()
        {
            Updated = GetLastUpdatedTime() ?? default(DateTime),
            Current = GetLanguageKey(),
            Supported = langRecords.Select(lr => new Language(lr)).ToList(),
            Translations = translations
        };
    }
}
