/*
 * Parsed from decoded field 2; GetKeyType returns Unknown (-1) when parsing fails.
 */
namespace BundleGUI.Activation.Enums
{
    public enum KeyType
    {
        Unknown = -1,
        Trial = 0,
        MSP,
        Purchased_Retail_Key,
        Retail_Offline_Key,
        Business_Offline_Key,
        Virtual_Edition_Key,
        Subscription_Key,
    }
}
