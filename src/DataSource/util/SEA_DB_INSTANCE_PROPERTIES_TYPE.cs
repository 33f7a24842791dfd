/*
 * Value types of database instance properties; string is the only one.
 */
namespace com.pelvevel.biz.DataSource.util
{
    public enum SEA_DB_INSTANCE_PROPERTIES_TYPE
    {
        SEA_STRING_TYPE
    }
}
