/*
 * Four values that are distinct powers of two, so a bitwise OR of them keeps each recoverable.
 */
namespace DM2ContentIndexingMsg
{
    public enum SECoreAttribute
    {
        SE_CORE_ATTR_CORE_NOT_CREATED = 1,
        SE_CORE_ATTR_DUMMY_CIINFO = 16,
        SE_CORE_ATTR_ONLY_DBINFO_IMPORT = 8,
        SE_CORE_ATTR_USE_ORIGINAL_CORE_NAME = 2
    }
}
