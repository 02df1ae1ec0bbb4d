/*
 * Static checks on the colon-separated string from ActivationHelper.DecodeProductKey, plus plain
 * text checks on a typed key. Feature tests read field 8, a run of '0'/'1' characters indexed by
 * KeyFeature ordinals. Key type comes from field 2, edition from field 4, region from field 6 and
 * install limit from field 10. Several checks also compare the key with the current machine
 * through MainBA.Model properties and VirtualEnvHelper, and pass when no restriction on the key
 * applies.
 */
using System;
using System.Text.RegularExpressions;
using BundleGUI.Activation.Enums;

namespace BundleGUI.Activation
{
    public class KeyVerification
    {
        /// <summary>
        /// A null key throws NullReferenceException here, as it does in CheckKeyLength.
        /// </summary>
        public static bool CheckKeyEmpty(string key)
        {
            return key.Length == 4;
        }

        /// <summary>
        /// 34 is five groups of six characters plus four dashes, the shape CheckKeyPattern
        /// enforces.
        /// </summary>
        public static bool CheckKeyLength(string key)
        {
            return key.Length == 34;
        }

        public static bool CheckKeyPattern(string key)
        {
            // Only upper-case letters and digits match, so lower-case input fails unless it is
            // folded to upper case before this call.
            string pattern = @"^[A-Z0-9]{6}-[A-Z0-9]{6}-[A-Z0-9]{6}-[A-Z0-9]{6}-[A-Z0-9]{6}$";
            return Regex.IsMatch(key, pattern);
        }

        /// <summary>
        /// Valid when the guid field (index 1) is non-empty after NUL stripping, meaning the native
        /// decoder wrote at least one non-NUL byte there.
        /// </summary>
        public static bool CheckKeyValid(string decodedKey)
        {
            var guid = decodedKey.Split(':')[1];
            return !string.IsNullOrEmpty(guid);
        }

        /// <summary>
        /// True only when both the new key and preKey decode as Trial. Any other current type
        /// returns false without decoding preKey. Decoding preKey goes through the native decoder,
        /// which loads the DLL if it is not loaded yet.
        /// </summary>
        public static bool CheckTrailKeyUseAgain(string decodedKey, string preKey)
        {
            var keyType = GetKeyType(decodedKey);
            if (keyType == KeyType.Trial)
            {
                var preDecodedKey = ActivationHelper.GetInstance().DecodeProductKey(preKey);
                var preKeyType = GetKeyType(preDecodedKey);
                return preKeyType == KeyType.Trial;
            }
            return false;
        }

        public static bool CheckInstallLimit(string decodedKey)
        {
            var keyType = GetKeyType(decodedKey);
            if (keyType == KeyType.Trial || keyType == KeyType.MSP)
            {
                // Turns Windows file time into Unix seconds. File time counts 100-nanosecond ticks
                // from the Windows epoch, so dividing by 10,000,000 gives seconds. Subtracting
                // 11,644,473,600, the gap in seconds between the two epochs, gives Unix time.
                long uct = (DateTime.UtcNow.ToFileTime() / 10000000) - 11644473600L;
                // Field 10 is read as a Unix timestamp, and the key passes while that moment is
                // still in the future. Other key types skip the check and pass.
                return (long.Parse(decodedKey.Split(':')[10]) > uct);
            }
            return true;
        }

        public static bool CheckHyperVEdition(string decodedKey)
        {
            return HasFeature(decodedKey, KeyFeature.HyperV);
        }

        public static bool IsPersonalEdition(string decodedKey)
        {
            return HasFeature(decodedKey, KeyFeature.Personal);
        }

        /// <summary>
        /// Passes unless the key has the Desktop flag and the machine's installation type is not
        /// "Client".
        /// </summary>
        public static bool CheckDesktopEdition(string decodedKey)
        {
            bool hasFeatureDesktop = HasFeature(decodedKey, KeyFeature.Desktop);
            if (hasFeatureDesktop)
            {
                var isClient = MainBA.Model.WindowsInstallationType == "Client";
                return hasFeatureDesktop && isClient;
            }
            return true;
        }

        /// <summary>
        /// For keys with the SBS flag: if WindowsProductSuite is empty, the edition ID must be
        /// ServerWinFoundation; otherwise the suite must equal one of the two Small Business
        /// strings. Keys without the flag pass.
        /// </summary>
        public static bool CheckSBSEdition(string decodedKey)
        {
            bool hasFeatureSBS = HasFeature(decodedKey, KeyFeature.SBS);
            if (hasFeatureSBS)
            {
                var isProductSuite = (MainBA.Model.WindowsProductSuite == "Small Business(Restricted)") || (MainBA.Model.WindowsProductSuite == "Small Business");
                var isServerFoundation = MainBA.Model.WindowsEditionID == "ServerWinFoundation";
                if (string.IsNullOrEmpty(MainBA.Model.WindowsProductSuite))
                {
                    return hasFeatureSBS && isServerFoundation;
                }
                return hasFeatureSBS && isProductSuite;
            }
            return true;
        }

        /// <summary>
        /// Unlike the other edition checks, a key without the Cluster flag returns false here. With
        /// the flag, the machine must report installation type "Server".
        /// </summary>
        public static bool CheckClusterEditionServer(string decodedKey)
        {
            bool hasFeatureCluster = HasFeature(decodedKey, KeyFeature.Cluster);
            if (hasFeatureCluster)
            {
                var isServer = MainBA.Model.WindowsInstallationType == "Server";
                return hasFeatureCluster && isServer;
            }
            return hasFeatureCluster;
        }

        public static bool CheckClusterEdition(string decodedKey)
        {
            return HasFeature(decodedKey, KeyFeature.Cluster);
        }

        public static bool CheckNoTracking(string decodedKey)
        {
            return HasFeature(decodedKey, KeyFeature.No_Tracking);
        }

        /// <summary>
        /// Queries WMI only when the key forbids virtual hosts, and then fails if VirtualEnvHelper
        /// reports a host. Keys without the flag pass.
        /// </summary>
        public static bool CheckNoVirtualHost(string decodedKey)
        {
            bool dontSupportVitrualHost = HasFeature(decodedKey, KeyFeature.No_Virtual_Host);
            if (dontSupportVitrualHost)
            {
                bool isHost = VirtualEnvHelper.IsVirtualHost();
                return !(dontSupportVitrualHost && isHost);
            }
            return true;
        }

        /// <summary>
        /// Same shape as CheckNoVirtualHost, using the No_Virtual_Guest flag and IsVirtualGuest.
        /// </summary>
        public static bool CheckNoVirtualGuest(string decodedKey)
        {
            bool dontSupportVitrualGuest = HasFeature(decodedKey, KeyFeature.No_Virtual_Guest);
            if (dontSupportVitrualGuest)
            {
                bool isGuest = VirtualEnvHelper.IsVirtualGuest();
                return !(dontSupportVitrualGuest && isGuest);
            }
            return true;
        }

        public static bool CheckITPro(string decodedKey)
        {
            return HasFeature(decodedKey, KeyFeature.ITPro);
        }

        public static bool CheckIsLinux(string decodedKey)
        {
            return HasFeature(decodedKey, KeyFeature.Linux);
        }

        public static bool CheckIsVStandby(string decodedKey)
        {
            return GetEncodedKeyEdition(decodedKey) == "1";
        }

        /// <summary>
        /// The region field (index 6) is compared as text, so these three checks match "32", "33"
        /// and "2" exactly.
        /// </summary>
        public static bool CheckIsSOLNETOR(string decodedKey)
        {
            return GetEncodedKeyRegion(decodedKey) == "32";
        }

        public static bool CheckIsSyvanex(string decodedKey)
        {
            return GetEncodedKeyRegion(decodedKey) == "33";
        }

        public static bool CheckIsEU(string decodedKey)
        {
            return GetEncodedKeyRegion(decodedKey) == "2";
        }

        /// <summary>
        /// Each trial check ANDs a feature flag with KeyType.Trial; the OnClient variants also
        /// require installation type "Client".
        /// </summary>
        public static bool CheckIsServerTrial(string decodedKey)
        {
            bool hasFeatureServer = HasFeature(decodedKey, KeyFeature.Server);
            bool isTrial = GetKeyType(decodedKey) == KeyType.Trial;
            return hasFeatureServer && isTrial;
        }

        public static bool CheckIsDesktopTrial(string decodedKey)
        {
            bool hasFeatureClient = HasFeature(decodedKey, KeyFeature.Desktop);
            bool isTrial = GetKeyType(decodedKey) == KeyType.Trial;
            return hasFeatureClient && isTrial;
        }

        public static bool CheckIsHAETrial(string decodedKey)
        {
            bool hasFeatureHAE = HasFeature(decodedKey, KeyFeature.HyperAgent_Enterprise);
            bool isTrial = GetKeyType(decodedKey) == KeyType.Trial;
            return hasFeatureHAE && isTrial;
        }

        public static bool CheckIsClusterTrialOnClient(string decodedKey)
        {
            bool hasFeatureCluster = HasFeature(decodedKey, KeyFeature.Cluster);
            bool isTrial = GetKeyType(decodedKey) == KeyType.Trial;
            bool isClient = MainBA.Model.WindowsInstallationType == "Client";
            return hasFeatureCluster && isTrial && isClient;
        }

        public static bool CheckIsHyperVTrialOnClient(string decodedKey)
        {
            bool hasFeatureHyperV = HasFeature(decodedKey, KeyFeature.HyperV);
            bool isTrial = GetKeyType(decodedKey) == KeyType.Trial;
            bool isClient = MainBA.Model.WindowsInstallationType == "Client";
            return hasFeatureHyperV && isTrial && isClient;
        }

        /// <summary>
        /// Requires the Server, Cluster and HyperAgent_Enterprise flags all set on a Trial key.
        /// </summary>
        public static bool CheckIsServerClusterHAETrial(string decodedKey)
        {
            bool hasFeatureServer = HasFeature(decodedKey, KeyFeature.Server);
            bool hasFeatureCluster = HasFeature(decodedKey, KeyFeature.Cluster);
            bool hasFeatureHAE = HasFeature(decodedKey, KeyFeature.HyperAgent_Enterprise);
            bool isTrial = GetKeyType(decodedKey) == KeyType.Trial;
            return hasFeatureServer && hasFeatureCluster && hasFeatureHAE && isTrial;
        }

        /// <summary>
        /// Any failure, such as a missing field or non-numeric text, yields Unknown. An integer
        /// with no matching member, such as 9, is cast through unchanged.
        /// </summary>
        public static KeyType GetKeyType(string decodedKey)
        {
            try
            {
                var keyType = int.Parse(decodedKey.Split(':')[2]);
                return (KeyType)keyType;
            }
            catch
            {
                return KeyType.Unknown;
            }
        }

        /// <summary>
        /// Takes the first ten characters of the languages field (index 9) and re-encodes them
        /// through the native registry encoder. If the field is shorter than ten characters,
        /// Substring throws; the exception is caught and an empty string is returned.
        /// </summary>
        public static string GetEncodedKeyLanguage(string decodedKey)
        {
            try
            {
                var encodedLanguage = decodedKey.Split(':')[9].Substring(0, 10);
                return ActivationHelper.GetInstance().EncodeProductKeyRegistry(encodedLanguage);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// These field readers do not catch exceptions: a string with fewer than five fields
        /// (edition) or seven fields (region) throws IndexOutOfRangeException.
        /// </summary>
        public static string GetEncodedKeyEdition(string decodedKey)
        {
            return decodedKey.Split(':')[4];
        }

        public static string GetEncodedKeyRegion(string decodedKey)
        {
            return decodedKey.Split(':')[6];
        }

        /// <summary>
        /// Reads the one character at the feature's ordinal. For example, HyperV is ordinal 11, so
        /// features "000000000001" has it set. A features string shorter than ordinal + 1 makes
        /// Substring throw, and no caller in this class catches it.
        /// </summary>
        private static bool HasFeature(string decodedKey, KeyFeature feature)
        {
            return decodedKey.Split(':')[8].Substring((int)feature, 1) == "1";
        }

    }
}
