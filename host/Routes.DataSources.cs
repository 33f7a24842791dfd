using System.Collections.Generic;
using com.pelvevel.biz.sea;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.host
{
    public static partial class Routes
    {
        private static Dictionary<string, Route> DataSources() => new Dictionary<string, Route>
        {
            { "/DatasourceHandler/CreateDatasource", Route.Of<CreateDataSourceReq>((c, r) => new DatasourceHandler().CreateDatasource(r, c.User.userId)) },
            { "/DatasourceHandler/GetDataSources", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().GetDataSources(c.User.userId, r.datasourceId, r.coreId, r.type, r.summary, dsList: r.dsList)) },
            { "/DatasourceHandler/GetDataSourceInfo", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().GetDataSourceInfo(c.User.userId, r.datasourceId, true)) },
            { "/DatasourceHandler/GetDataSourcesBasicInfo", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().GetDataSourcesBasicInfo(c.User.userId, r.datasourceId, r.coreId, r.dsType, r.cloudId)) },
            { "/DatasourceHandler/GetDataSourceId", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().GetDataSourceId(c.User.userId, r.datasourceName)) },
            { "/DatasourceHandler/GetDataSourceProperty", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().GetDataSourceProperty(r.datasourceId, r.propertyName)) },
            { "/DatasourceHandler/DeleteDatasource", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().DeleteDatasource(c.User.userId, r.datasourceId, r.coreId, r.forceDelete)) },
        };
    }
}
