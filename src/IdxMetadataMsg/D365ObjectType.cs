/*
 * Five kinds numbered 0 to 4; three prefixed aliases reuse 0 to 2, so ToString on those values may
 * return either name.
 */
namespace IdxMetadataMsg
{
    public enum D365ObjectType
    {
        NoType = 0,
        DYNAMIC365_OBJECTTYPE_NONE = 0,
        Instance = 1,
        DYNAMIC365_OBJECTTYPE_INSTANCE = 1,
        Entity = 2,
        DYNAMIC365_OBJECTTYPE_ENTITY = 2,
        Field = 3,
        ServiceMangement = 4
    }
}
