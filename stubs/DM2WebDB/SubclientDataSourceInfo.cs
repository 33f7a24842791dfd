// Stand-in for the management server's subclient with the datasource and cloud that index it.
namespace DM2WebDB
{
    public class SubclientDataSourceInfo
    {
        public int SubclientId;
        public int DataSourceId;
        public int CloudId;
        public AppMsg.CloudServerType CloudType;
        public string Property;
    }
}
