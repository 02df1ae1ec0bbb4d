using System;
using BundleGUI.Activation;
using BundleGUI.Activation.Enums;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The rules on decoded keys, written in the ':'-joined shape of
    /// ActivationHelper.DecodeProductKey: key, guid, type, deactivate limit, edition, major
    /// version, region, unit range, features, languages, install limit, time.
    /// </summary>
    public class KeyVerificationTests
    {
        private const string Key = "AB12CD-EF34GH-IJ56KL-MN78OP-QR90ST";

        private static string Decoded(string type = "2", string edition = "0", string region = "0", string features = "000000000000000", long installLimit = 0)
        {
            // The defaults give a purchased retail key (type 2), no features and an install limit
            // of 0.
            return string.Join(":", Key, "guid", type, "0", edition, "6", region, "1", features, "1000000000", installLimit.ToString(), "2026-12-14-09-00-00");
        }

        private static string Features(params KeyFeature[] set)
        {
            // There are 15 flags, one for each KeyFeature value, so every value used must be below
            // 15.
            char[] flags = "000000000000000".ToCharArray();
            foreach (KeyFeature feature in set)
            {
                flags[(int)feature] = '1';
            }
            return new string(flags);
        }

        [Fact]
        public void KeyTypeComesFromFieldTwoAndIsUnknownWhenNotANumber()
        {
            Assert.Equal(KeyType.Purchased_Retail_Key, KeyVerification.GetKeyType(Decoded(type: "2")));
            Assert.Equal(KeyType.Trial, KeyVerification.GetKeyType(Decoded(type: "0")));
            // An empty type field and an empty string both give Unknown rather than throwing.
            Assert.Equal(KeyType.Unknown, KeyVerification.GetKeyType(Decoded(type: "")));
            Assert.Equal(KeyType.Unknown, KeyVerification.GetKeyType(""));
        }

        [Fact]
        public void FeatureFlagsAreReadByTheirPositionInFieldEight()
        {
            // Only the Cluster and HyperV positions are set. Every other check must read its own
            // position as clear.
            string decoded = Decoded(features: Features(KeyFeature.Cluster, KeyFeature.HyperV));

            Assert.True(KeyVerification.CheckClusterEdition(decoded));
            Assert.True(KeyVerification.CheckHyperVEdition(decoded));
            Assert.False(KeyVerification.IsPersonalEdition(decoded));
            Assert.False(KeyVerification.CheckIsLinux(decoded));
            Assert.False(KeyVerification.CheckITPro(decoded));
            Assert.False(KeyVerification.CheckNoTracking(decoded));
        }

        [Fact]
        public void TrialRulesNeedBothTheTrialTypeAndTheirFeatures()
        {
            string features = Features(KeyFeature.Server, KeyFeature.Cluster, KeyFeature.HyperAgent_Enterprise);

            // The trial type and all three features are each required. Dropping
            // HyperAgent_Enterprise or using type 2 fails the check.
            Assert.True(KeyVerification.CheckIsServerClusterHAETrial(Decoded(type: "0", features: features)));
            Assert.False(KeyVerification.CheckIsServerClusterHAETrial(Decoded(type: "2", features: features)));
            Assert.False(KeyVerification.CheckIsServerClusterHAETrial(Decoded(type: "0", features: Features(KeyFeature.Server, KeyFeature.Cluster))));
            Assert.True(KeyVerification.CheckIsServerTrial(Decoded(type: "0", features: features)));
            // The same server features do not pass the desktop trial check.
            Assert.False(KeyVerification.CheckIsDesktopTrial(Decoded(type: "0", features: features)));
        }

        [Fact]
        public void RegionAndEditionCodesSelectTheirChecks()
        {
            // Region 2 selects EU and edition 1 selects VStandby. Region 32 is SOLNETOR and 33 is
            // Syvanex, and none of them passes another's check.
            string eu = Decoded(region: "2", edition: "1");
            Assert.True(KeyVerification.CheckIsEU(eu));
            Assert.True(KeyVerification.CheckIsVStandby(eu));
            Assert.False(KeyVerification.CheckIsSOLNETOR(eu));
            Assert.False(KeyVerification.CheckIsSyvanex(eu));

            Assert.True(KeyVerification.CheckIsSOLNETOR(Decoded(region: "32")));
            Assert.True(KeyVerification.CheckIsSyvanex(Decoded(region: "33")));
            Assert.False(KeyVerification.CheckIsEU(Decoded(region: "32")));
            Assert.False(KeyVerification.CheckIsVStandby(Decoded(edition: "2")));
        }

        [Fact]
        public void InstallLimitExpiresOnlyTrialAndMspKeys()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // Types 0 and 1 fail once the Unix-seconds limit has passed. Type 2 ignores the limit.
            // The one-hour margins keep clock drift out of the result.
            Assert.True(KeyVerification.CheckInstallLimit(Decoded(type: "0", installLimit: now + 3600)));
            Assert.False(KeyVerification.CheckInstallLimit(Decoded(type: "0", installLimit: now - 3600)));
            Assert.False(KeyVerification.CheckInstallLimit(Decoded(type: "1", installLimit: now - 3600)));
            Assert.True(KeyVerification.CheckInstallLimit(Decoded(type: "2", installLimit: now - 3600)));
        }

        [Fact]
        public void KeyTextRules()
        {
            Assert.True(KeyVerification.CheckKeyPattern(Key));
            // Lowercase letters fail the pattern.
            Assert.False(KeyVerification.CheckKeyPattern(Key.ToLowerInvariant()));
            // This key has the same 34-character length, but its groups of 5 and 7 fail the
            // six-per-group pattern.
            Assert.False(KeyVerification.CheckKeyPattern("AB12C-DEF34GH-IJ56KL-MN78OP-QR90ST"));
            Assert.True(KeyVerification.CheckKeyLength(Key));
            // Five groups of 6 and 4 dashes make 34 characters, and 35 fails.
            Assert.False(KeyVerification.CheckKeyLength(Key + "X"));
            // The key page joins five empty boxes as "----".
            Assert.True(KeyVerification.CheckKeyEmpty("----"));
            Assert.False(KeyVerification.CheckKeyEmpty(Key));
        }
    }
}
