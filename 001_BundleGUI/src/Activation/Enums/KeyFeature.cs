/*
 * Each member's ordinal is the character index HasFeature reads in the decoded features field, so
 * reordering or inserting members changes every flag lookup.
 */
namespace BundleGUI.Activation.Enums
{
    public enum KeyFeature
    {
        Personal,
        Desktop,
        Server,
        Linux,
        SBS,
        Cluster,
        No_Virtual_Host,
        No_Virtual_Guest,
        Basic,
        ITPro,
        No_Tracking,
        HyperV,
        HyperAgent_Basic,
        HyperAgent_Enterprise,
        RDX,
    }
}
