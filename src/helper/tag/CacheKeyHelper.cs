/*
 * Builds a user's tag cache key by prefixing the user guid with USER_TAGS_.
 */
namespace com.pelvevel.biz.helper.tag
{
    public static class CacheKeyHelper
    {
        public static string BuildUserTagsKey(string userGuid)
        {
            return "USER_TAGS_" + userGuid;
        }
    }
}
