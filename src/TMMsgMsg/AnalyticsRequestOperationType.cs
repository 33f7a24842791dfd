/*
 * Analytics request kinds: create, Solr import or database collection, numbered 0 to 2.
 */
namespace TMMsgMsg
{
    public enum AnalyticsRequestOperationType
    {
        CREATE = 0,
        SOLR_IMPORT = 1,
        DB_COLLECTION = 2
    }
}
