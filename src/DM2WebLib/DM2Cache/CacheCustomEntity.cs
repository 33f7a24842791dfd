/*
 * Custom cache entity names: UserPreferences and ALL_USERS.
 */
namespace DM2WebLib.DM2Cache
{
    public enum CacheCustomEntity
    {
        UserPreferences,
        ALL_USERS
    }
}
