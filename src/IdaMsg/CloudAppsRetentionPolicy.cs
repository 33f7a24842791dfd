/*
 * Retention rule of a type plus a day count; an unset type reads as KEEP_FOREVER, which is 0.
 */
namespace IdaMsg
{
    public class CloudAppsRetentionPolicy
    {
        public CloudAppsRetentionType type;
        public int numOfDaysForMediaPruning;
    }
}
