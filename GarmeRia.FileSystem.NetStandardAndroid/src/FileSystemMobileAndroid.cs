/*
 * Resolves Android storage locations and reads files packaged as app assets, supplying the
 * platform-specific parts of the shared mobile file-system base.
 */
using Android.App;
using Android.Content.Res;
using Android.OS;
using GarmeRia.FileSystem.NetStandard;
using System;
using System.IO;

namespace GarmeRia.FileSystem.NetStandardAndroid
{
    public class FileSystemMobileAndroid : FileSystemMobileNetStandardBase
    {
        public override string GetAppDirectory()
        {
            // On Android, Personal resolves to the app's own private storage, not to shared
            // storage.
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        }

        public override string GetPublicDirectory()
        {
            string root = null;
            // When external storage is not mounted, root stays null, so callers must handle a
            // missing public directory.
            if (Android.OS.Environment.ExternalStorageState == Android.OS.Environment.MediaMounted)
            {
                root = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
            }
            return root;
        }

        public override string GetBundledResourceUri()
        {
            return @"file:///android_asset";
        }

        public override byte[] ReadBundledResource(string file)
        {
            AssetManager assets = Application.Context.Assets;
            using (Stream s = assets.Open(file))
            {
                using (MemoryStream data = new MemoryStream())
                {
                    // The whole asset is buffered in memory so it can be returned as one array
                    // after both streams are disposed.
                    s.CopyTo(data);
                    return data.ToArray();
                }
            };
        }
    }
}
