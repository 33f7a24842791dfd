/*
 * Enumeration with a single member, ONLINE_DATA, whose implicit value is zero.
 */
namespace com.pelvevel.biz.restore
{
    public enum DatasourceDataType
    {
        ONLINE_DATA
    }
}
