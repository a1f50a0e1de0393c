/*
 * Works out and caches the directories used for translation storage. One process-wide instance
 * keeps whichever file system it was first given. Each path is computed once, on first read, and
 * MainDir is built under RootDir.
 */
using System;
using System.IO;
using GarmeRia.FileSystem.Common;

namespace GarmeRia.Package.TranslatorFamilyLocalizations.Storage;

public class FolderPaths
{
    private const string MAIN_CACHE_DIR = "TranslatorFamilyLocalizations";

    private IFileSystemMobile _fileSystem;
    private static FolderPaths _instance;

    private string _rootDir;
    private string _mainDir;

    private FolderPaths(IFileSystemMobile fileSystem)
    {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    /// <summary>
    /// After the first call, later calls return the same instance and ignore their argument. A null
    /// first argument throws, and no instance is stored.
    /// </summary>
    public static FolderPaths Get(IFileSystemMobile fileSystem)
    {
        if(_instance == null)
        {
            _instance = new FolderPaths(fileSystem);
        }

        return _instance;
    }
    public string RootDir
    {
        get
        {
            if (_rootDir == null)
            {
                _rootDir = _fileSystem.GetAppDirectory();
            }
            return _rootDir;
        }
    }

    public string MainDir
    {
        get
        {
            if (_mainDir == null)
            {
                // Joins the app directory with the fixed folder name; TranslationDatabase keeps
                // its database file in this folder.
                _mainDir = Path.Combine(RootDir, MAIN_CACHE_DIR);
            }
            return _mainDir;
        }
    }
}
