// Stand-in for the management server's restore offset sync option.
namespace DM2WebDB
{
    public enum EDMRestoreOffsetSyncOption
    {
        Disabled,
        Enabled
    }
}
