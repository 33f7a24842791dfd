/*
 * Two retention modes; KEEP_FOREVER is 0 and so is the default value.
 */
namespace IdaMsg
{
    public enum CloudAppsRetentionType
    {
        KEEP_FOREVER = 0,
        DELETE_FILES_OLDER_THAN_X_DAYS = 1
    }
}
