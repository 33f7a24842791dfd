/*
 * Data source kinds; DataSourceTypeSQLServer, value 1, is the single member.
 */
namespace dataprot.platform
{
    public enum DataSourceType
    {
        DataSourceTypeSQLServer = 1
    }
}
