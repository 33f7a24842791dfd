/*
 * Read-write status of database instance properties, with one value, 0.
 */
namespace com.pelvevel.biz.DataSource.util
{
    public enum SEA_DB_INSTANCE_PROPERTIES_RW_STATUS
    {
        SEA_ALL
    }
}
