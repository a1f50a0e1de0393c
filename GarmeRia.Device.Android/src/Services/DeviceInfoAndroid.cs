/*
 * Supplies Android device facts to the shared DeviceInfoBase contract: platform, product, SDK
 * level, fingerprint, serial, Android ID and the installing package. Product, SDK and fingerprint
 * come straight from Build on every read. Install source, emulator flag, platform, serial and
 * Android ID are computed on first use and cached in fields. The emulator flag is static, so all
 * instances share it. Serial depends on Uuid: when neither the Build serial nor GetSerial yields a
 * usable value, the Android ID is used instead.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using System;

namespace GarmeRia.Device.Android.Services
{
    using Device = GarmeRia.Device.Services;

    public class DeviceInfoAndroid : Device.DeviceInfoBase
    {
        private const string ANDROID_PLATFORM = "Android";
        private const string AMAZON_PLATFORM = "amazon-fireos";
        private const string AMAZON_DEVICE = "Amazon";
        private string _installSource;
        private static bool? _isEmulator;
        private string _platform;
        private string _serial;
        private string _uuid;
        public override string InstallSource
        {
            get
            {
                // Only a null or empty cached value triggers a lookup, so 'Unknown' and
                // 'SideLoaded' results are cached just like real installer names.
                if (string.IsNullOrEmpty(_installSource))
                {
                    _installSource = GetInstallSource();
                }

                return _installSource;
            }
        }
        public override bool IsEmulator
        {
            get
            {
                if (!_isEmulator.HasValue)
                {
                    // Android SDK emulator
                    var fingerprint = global::Android.OS.Build.Fingerprint;
                    // This is a case-sensitive substring test on the build fingerprint. The answer
                    // is cached for the whole process in a static field.
                    _isEmulator = fingerprint.Contains("vbox") || fingerprint.Contains("generic");
                }

                return _isEmulator.Value;
            }
        }
        public override string Fingerprint
        {
            get
            {
                return global::Android.OS.Build.Fingerprint;
            }
        }
        public override string Platform
        {
            get
            {
                if (_platform == null)
                {
                    // amazon overrides the device field
                    if (IsAmazonDevice())
                    {
                        _platform = AMAZON_PLATFORM;
                    }
                    else
                    {
                        _platform = ANDROID_PLATFORM;
                    }
                }

                return _platform;
            }
        }
        public override string Product
        {
            get
            {
                return global::Android.OS.Build.Product;
            }
        }
        public override string Serial
        {
            get
            {
                if (_serial == null)
                {
                    _serial = global::Android.OS.Build.Serial;
                    // Build.Serial is checked first, and GetSerial is tried only when that value
                    // is null, blank, 'unknown' or '0'. A SecurityException yields an empty
                    // string, while any other error is logged and leaves the Build value in place.
                    if (InvalidSerial(_serial))
                    {
                        try
                        {
                            _serial = global::Android.OS.Build.GetSerial();
                        }
                        catch (Java.Lang.SecurityException)
                        {
                            // Missing permissions - READ_PHONE_STATE
                            _serial = string.Empty;
                        }
                        catch (Exception ex)
                        {
                            Core.Log.Error($"Unexpected error {ex}");
                        }
                    }

                    // The serial is still unusable after both attempts, so the Android ID from
                    // Uuid stands in. That can be an empty string, which is non-null and therefore
                    // not looked up again.
                    if (InvalidSerial(_serial))
                    {
                        _serial = Uuid;
                    }
                }

                return _serial;
            }
        }
        public override string Sdk
        {
            get
            {
                return global::Android.OS.Build.VERSION.Sdk;
            }
        }
        public override string SdkId
        {
            get
            {
                // Casts the API level enum to its number and formats it as text, so level 33 gives
                // "33".
                return ((int)global::Android.OS.Build.VERSION.SdkInt).ToString();
            }
        }
        public override string Uuid
        {
            get
            {
                if (_uuid == null)
                {
                    try
                    {
                        var context = global::Android.App.Application.Context;
                        // If GetString returns null, _uuid stays null and the lookup repeats on
                        // the next read. Exceptions cache an empty string instead.
                        _uuid = Settings.Secure.GetString(context.ContentResolver, Settings.Secure.AndroidId);
                    }
                    catch (Java.Lang.SecurityException)
                    {
                        // Missing permissions - READ_PHONE_STATE
                        _uuid = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        Core.Log.Error($"Unexpected error {ex}");
                        _uuid = string.Empty;
                    }
                }

                return _uuid;
            }
        }
        private static bool InvalidSerial(string serial)
        {
            // Null, whitespace-only, 'unknown' and '0' count as placeholders rather than real
            // serials.
            return string.IsNullOrWhiteSpace(serial) || serial == "unknown" || serial == "0";
        }

        private bool IsAmazonDevice()
        {
            // This is an exact, case-sensitive comparison of the manufacturer with 'Amazon'.
            if (global::Android.OS.Build.Manufacturer.Equals(AMAZON_DEVICE))
            {
                return true;
            }
            return false;
        }

        private string GetInstallSource()
        {
            try
            {
                var packageName = Application.Context.PackageName;
                // An empty package name can't be queried, so it is reported as 'Unknown'. A null
                // installer name maps to 'SideLoaded'.
                if (string.IsNullOrEmpty(packageName))
                {
                    return "Unknown";
                }

                return GetInstallerSource(packageName) ?? "SideLoaded";
            }
            catch (Exception ex)
            {
                // Any exception from the package-manager lookup, such as an unknown package name,
                // is logged and reported as 'Unknown'.
                Core.Log.Error("Unable to get the install package name", ex);
                return "Unknown";
            }


        }

        private string GetInstallerSource(string packageName)
        {
            // From API 33 the installer is read through InstallSourceInfo; older levels use
            // GetInstallerPackageName.
            if ((int)Build.VERSION.SdkInt >= 33)
            {
                InstallSourceInfo installSourceInfo;
                installSourceInfo = Application.Context.PackageManager.GetInstallSourceInfo(packageName);
                return installSourceInfo.InstallingPackageName;
            }


            return Application.Context.PackageManager.GetInstallerPackageName(packageName) ?? "SideLoaded";
        }
    }
}
