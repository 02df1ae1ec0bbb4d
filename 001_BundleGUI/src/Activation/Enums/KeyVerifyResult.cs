/*
 * The native verify result is cast straight to this type. OK is 0, and from OnlyAllowGUI on the
 * numbers jump to 100, 101 and 102.
 */
namespace BundleGUI.Activation.Enums
{
    public enum KeyVerifyResult
    {
        OK,
        NotValidKey,
        NotAIPKey,
        NotSupportEditions,
        NotSupportOEMs,
        NotMatchOSEdition,
        NotAllowedPhysicalMachine,
        NotAllowedVirtualMachine,
        NotAllowedTrialKey,
        UpgradeNotMatchEdition,
        OnlyAllowGUI = 100,
        IsTrialKey,
        HBAKey,
    }
}
