/*
 * Maps a client type name to a new data cube client instance.
 */
using DM2WebLib;

namespace com.pelvevel.biz.com.pelvevel.biz.sea
{
    class DataCubeClientFactory
    {
        public static global::com.pelvevel.biz.sea.IDataCubeClient createAndReturnObj(string clientType)
        {
            global::com.pelvevel.biz.sea.IDataCubeClient dcClient = null;
            // Matching is exact and case-sensitive; any other name, including null, returns null.
            if (clientType == "archiverClient")
            {
                dcClient = new global::com.pelvevel.biz.sea.FSArchiverClient();
            }
            else if (clientType == "DatasourceClientConnector")
            {
                dcClient = new global::com.pelvevel.biz.sea.DataSourceClientConnector();
            }
            return dcClient;
        }
    }
}
