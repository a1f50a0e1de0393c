/*
 * Holds the app's runtime settings, most of them debug overrides compared against the AppConsts
 * defaults. AreDebugFlagsSet returns true as soon as any override differs from its default.
 * GetDebugFlagsString names each differing override, one per line, except the throttle poll count,
 * which it does not list. ResetDebugFlags restores the overrides but leaves Debug, UpateType,
 * UseMockBilling, ThrottlePollCount and EmergencyBackupDone unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CATI.Core.Models;
using CATI.Core.Services;
using GarmeRia.Package.Translator;

namespace CATI.Core
{
    public class AppConfig
    {
        /// <summary>
        /// AppConsts.PortalEndpoint also uses this value, with trailing slashes trimmed, as the
        /// host for the privacy policy and NDA pages.
        /// </summary>
        public string CustomEndpoint { get; set; }

        /// <summary>
        /// Replaces the gRPC endpoint, as CustomEndpoint replaces the REST one.
        /// </summary>
        public string CustomGrpcEndpoint { get; set; }

        /// <summary>
        /// Replaces the external IP lookup address.
        /// </summary>
        public string CustomIpDataEndpoint { get; set; }

        public AppUpdateType UpateType { get; set; }

        /// <summary>
        /// These three members are public fields rather than properties, initialised from
        /// AppConsts.
        /// </summary>
        public string AppPackageName = AppConsts.APP_PACKAGE_NAME;

        public int AppVersion { get; set; } = AppConsts.APP_VERSION_CONST;

        public string AppVersionDisplay = AppConsts.APP_RELEASE_NAME;

        /// <summary>
        /// Compared by value against the nullable constant, so a null date here counts as an
        /// override.
        /// </summary>
        public DateTime? ReleaseDate = AppConsts.RELEASE_DATE_CONST;

        public bool Debug { get; set; }

        public bool ShowUpgradeLink { get; set; }

        public bool ForceVisibleBilling { get; set; }

        /// <summary>
        /// Any value other than the default counts as a debug flag in AreDebugFlagsSet.
        /// </summary>
        public int ThrottlePollCount { get; set; } = InterviewerAppService.THROTTLE_COUNT_DEFULT;

        public bool SkipNumberDialer { get; set; }

        public bool SkipNumberValidation { get; set; }

        public bool IgnoreBillingTimeRestraint { get; set; }

        public bool ForceProfileInfo { get; set; }

        public bool ForceNda { get; set; }

        /// <summary>
        /// A list holding a single None entry means no translation debugging; see
        /// HasTranslationDebugFlags.
        /// </summary>
        public IList<TranslateDebugFlag> TranslatorFlag { get; set; }

        public bool UseMockBilling { get; set; }

        public IList<string> ExtraPollIds { get; set; }

        public bool EmergencyBackupDone { get; set; }

        /// <summary>
        /// Derived on every read, so it always mirrors EmergencyBackupDone.
        /// </summary>
        public bool EmergencyBackupNeeded => !EmergencyBackupDone;

        /// <summary>
        /// Checks run in order and the first override found returns true; Debug, UseMockBilling,
        /// UpateType and EmergencyBackupDone are not considered.
        /// </summary>
        public bool AreDebugFlagsSet()
        {
            if (
                ShowUpgradeLink
                || ForceProfileInfo
                || ForceNda
                || ForceVisibleBilling
                || SkipNumberDialer
                || SkipNumberValidation
                || IgnoreBillingTimeRestraint
            )
            {
                return true;
            }

            if (ThrottlePollCount != InterviewerAppService.THROTTLE_COUNT_DEFULT)
            {
                return true;
            }

            if (ReleaseDate != AppConsts.RELEASE_DATE_CONST)
            {
                return true;
            }

            if (AppPackageName != AppConsts.APP_PACKAGE_NAME)
            {
                return true;
            }

            if (AppVersion != AppConsts.APP_VERSION_CONST)
            {
                return true;
            }

            // A null list makes the lifted comparison false, so null and empty are both treated as
            // unset.
            if (ExtraPollIds?.Count > 0)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(CustomEndpoint) || !string.IsNullOrEmpty(CustomGrpcEndpoint)
                || !string.IsNullOrEmpty(CustomIpDataEndpoint))
            {
                return true;
            }

            return HasTranslationDebugFlags();
        }

        public string GetDebugFlagsString()
        {
            StringBuilder builder = new StringBuilder();

            if (ShowUpgradeLink)
            {
                builder.AppendLine("ShowUpgradeLink");
            }

            if (ForceProfileInfo)
            {
                builder.AppendLine("ForceProfileInfo");
            }

            if (ForceNda)
            {
                builder.AppendLine("ForceNda");
            }

            if (ForceVisibleBilling)
            {
                builder.AppendLine("ForceVisibleBilling");
            }

            if (SkipNumberDialer)
            {
                builder.AppendLine("SkipNumberDialer");
            }

            if (SkipNumberValidation)
            {
                builder.AppendLine("SkipNumberValidation");
            }

            if (IgnoreBillingTimeRestraint)
            {
                builder.AppendLine("IgnoreBillingTimeRestraint");
            }

            if (ReleaseDate != AppConsts.RELEASE_DATE_CONST)
            {
                builder.AppendLine("ReleaseDate");
            }

            if (AppPackageName != AppConsts.APP_PACKAGE_NAME)
            {
                builder.AppendLine("AppPackageName");
            }

            if (AppVersion != AppConsts.APP_VERSION_CONST)
            {
                builder.AppendLine("AppVersion");
            }

            // All translator flags are written on a single line with no separator between them.
            if (HasTranslationDebugFlags())
            {
                foreach (var flag in TranslatorFlag)
                {
                    builder.Append(flag.ToString());
                }
                builder.AppendLine();
            }

            if (ExtraPollIds?.Count > 0)
            {
                builder.Append("ExtraPollIds:");
                // Example: ExtraPollIds ["a", "b"] produces the line "ExtraPollIds: a b".
                foreach (var id in ExtraPollIds)
                {
                    builder.Append($" {id}");
                }
                builder.AppendLine();
            }

            if (!string.IsNullOrEmpty(CustomEndpoint))
            {
                builder.AppendLine($"CustomEndpoint: {CustomEndpoint}");
            }

            if (!string.IsNullOrEmpty(CustomGrpcEndpoint))
            {
                builder.AppendLine($"CustomGrpcEndpoint: {CustomGrpcEndpoint}");
            }

            if (!string.IsNullOrEmpty(CustomIpDataEndpoint))
            {
                builder.AppendLine($"CustomIpDataEndpoint: {CustomIpDataEndpoint}");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Two or more entries count as set whatever their values; a single entry counts only when
        /// it is not None; null or empty counts as unset.
        /// </summary>
        private bool HasTranslationDebugFlags()
        {
            if (TranslatorFlag?.Count > 0)
            {
                if (TranslatorFlag?.Count > 1)
                {
                    return true;
                }
                else
                {
                    return TranslatorFlag[0] != TranslateDebugFlag.None;
                }
            }

            return false;
        }

        public void ResetDebugFlags()
        {
            ShowUpgradeLink = false;
            ForceProfileInfo = false;
            ForceNda = false;
            ForceVisibleBilling = false;
            SkipNumberDialer = false;
            SkipNumberValidation = false;
            IgnoreBillingTimeRestraint = false;

            ReleaseDate = AppConsts.RELEASE_DATE_CONST;
            AppPackageName = AppConsts.APP_PACKAGE_NAME;
            AppVersion = AppConsts.APP_VERSION_CONST;
            // A one-element array holding the enum's default value; HasTranslationDebugFlags then
            // reports flags set unless that default equals None.
            TranslatorFlag = new TranslateDebugFlag[1];
            // Null rather than an empty list; both read as unset.
            ExtraPollIds = null;
            CustomEndpoint = null;
            CustomGrpcEndpoint = null;
            CustomIpDataEndpoint = null;
        }
    }
}
