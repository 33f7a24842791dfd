using System.Collections.Generic;
using DM2WebDB;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Feeds the inventory's client data source with the rows of EDiscoveryGetAllClients, run with
    /// the parameters given (the caller id).
    /// </summary>
    public class EDiscoveryClientsDataProvider : global::com.pelvevel.biz.com.pelvevel.biz.sea.BaseDataProvider
    {
        public Dictionary<string, object> parameters;

        public EDiscoveryClientsDataProvider()
        {
            DataProviderType = global::com.pelvevel.biz.com.pelvevel.biz.sea.DataProviderTypeEnum.EdiscoveryClients;
        }

        public EDiscoveryClientsDataProvider(int datasourceId, Dictionary<string, object> parameters) : this()
        {
            DataSourceId = datasourceId;
            this.parameters = parameters;
        }

        public override CvSqlDataReader executeSP(string dbConnectionString)
        {
            return new DM2WebDB.sea.dbDatasourceHandler().BuildSqlDataReaderForProcedure(dbConnectionString, "EDiscoveryGetAllClients", parameters);
        }
    }
}
