using System.Collections.Generic;
using DM2WebDB;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Feeds the inventory's users and user groups data source with the rows of EDiscoveryGetUsers, run with
    /// the parameters given (the caller id).
    /// </summary>
    public class EDiscoveryUsersDataProvider : global::com.pelvevel.biz.com.pelvevel.biz.sea.BaseDataProvider
    {
        public Dictionary<string, object> parameters;

        public EDiscoveryUsersDataProvider()
        {
            DataProviderType = global::com.pelvevel.biz.com.pelvevel.biz.sea.DataProviderTypeEnum.EdiscoveryUsers;
        }

        public EDiscoveryUsersDataProvider(int datasourceId, Dictionary<string, object> parameters) : this()
        {
            DataSourceId = datasourceId;
            this.parameters = parameters;
        }

        public override CvSqlDataReader executeSP(string dbConnectionString)
        {
            return new DM2WebDB.sea.dbDatasourceHandler().BuildSqlDataReaderForProcedure(dbConnectionString, "EDiscoveryGetUsers", parameters);
        }
    }
}
