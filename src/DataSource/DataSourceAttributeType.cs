/*
 * Datasource attributes, numbered 0 and 1 in declaration order.
 */
namespace com.pelvevel.biz.DataSource
{
    public enum DataSourceAttributeType
    {
        SUPPORTS_BACKUP_COPY,
        SUPPORTS_MULTI_NODE_CONFIG
    }
}
