/*
 * One item type, unknown, at 0, so unset fields read as it.
 */
namespace IdxMetadataMsg
{
    public enum TeamsItemType
    {
        TEAMS_ITEM_TYPE_UNKNOWN = 0
    }
}
