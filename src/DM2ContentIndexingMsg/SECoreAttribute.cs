namespace DM2ContentIndexingMsg
{
    public enum SECoreAttribute
    {
        SE_CORE_ATTR_CORE_NOT_CREATED,
        SE_CORE_ATTR_DUMMY_CIINFO,
        SE_CORE_ATTR_ONLY_DBINFO_IMPORT,
        SE_CORE_ATTR_USE_ORIGINAL_CORE_NAME
    }
}
