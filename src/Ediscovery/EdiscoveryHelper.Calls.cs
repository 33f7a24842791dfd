using System.Collections.Generic;
using com.pelvevel.biz.http;
using com.pelvevel.biz.security;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class EdiscoveryHelper : HttpBaseModule
    {
        /// <summary>The caller's session token, which calls to the search server carry.</summary>
        private string userSession => TokenHelper.GetCurrentToken();

        /// <summary>The valid properties of a data source that is no database (and no e-mail one unless said).</summary>
        public List<DM2ContentIndexingMsg.SEProperty> GetCommonValidProperties(int inventoryDatasourceId, DM2ContentIndexingMsg.SEDataSource datasource, int projectCloudId, bool isFileSystem,
            bool isEmailDataSource = false)
        {
            return GetCommonValidProperties(inventoryDatasourceId, datasource, projectCloudId, isFileSystem, isEmailDataSource, false);
        }
    }
}
