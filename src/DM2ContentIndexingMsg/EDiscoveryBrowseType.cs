/*
 * Seven browse types in mixed naming styles, valued 0 to 6 in declaration order.
 */
namespace DM2ContentIndexingMsg
{
    public enum EDiscoveryBrowseType
    {
        BACKEDUP_SUBCLIENTS,
        browseagents,
        cvEDiscoveryBrowseType_BackupSet,
        ALL,
        BACKUP,
        LOCAL,
        UNC
    }
}
