/*
 * Datasource property names, numbered 0 and 1 in declaration order.
 */
namespace com.pelvevel.biz.DataSource
{
    public enum DsProperty
    {
        additionalinfo,
        roletypename
    }
}
