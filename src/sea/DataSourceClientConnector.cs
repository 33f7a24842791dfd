/*
 * Implements IDataCubeClient, but only updateClient does any work. In create mode it takes the
 * first data source of the first collection and reads its pseudoclientid property. It stores that
 * value as an external property of the data source, then writes the data source id as a property
 * on the client whose numeric id is that value. The other three methods do nothing and return
 * false. Failures come back in the error field of a new GetCollectionsResp rather than as
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB;
using com.pelvevel.biz.sea.DCubeDataContract;
using com.pelvevel.biz.common;



namespace com.pelvevel.biz.sea
{
    class DataSourceClientConnector : IDataCubeClient
    {
        /// <summary>
        /// Returns an empty GetCollectionsResp when createMode is false or when the work succeeds,
        /// so callers must check error rather than the return value itself.
        /// </summary>
        public GetCollectionsResp updateClient(GetCollectionsResp collectionInformation, bool createMode)
        {
            string methodName = "DataSourceClientConnector:updateClient";
            GetCollectionsResp errResp = new GetCollectionsResp();
            List<SECollectionInfo> collections = collectionInformation.collections;
            if (createMode)
            {
                if (collections != null && collections.Count > 0)
                {
                    SECollectionInfo collectionInfo = collections.First();
                    // Assumes the first collection has at least one data source; this lookup sits
                    // outside the try block below.
                    SEDataSource dsInfo = collectionInfo.datasources.First();
                    LogUtil.getLogger().DebugLvl(methodName, 5, "Updating PseudoClient for Datasource Id : {0} and DataSource Name: {1}", dsInfo.datasourceId, dsInfo.datasourceName);
                    // With no pseudoclientid property nothing is written and the response carries
                    // no error.
                    SEProperty itemFound = dsInfo.properties.Find((property => property.propertyName == "pseudoclientid"));
                    if (itemFound != null)
                    {
                        try
                        {
                            DatasourceHandler handler = new DatasourceHandler();
                            handler.UpdateDSExternalProperty(dsInfo.userId, dsInfo.datasourceId, "pseudoclientid", itemFound.propertyValue);
                            dmClient client = new dmClient();
                            // Runs after the data source property update, so if Int32.Parse fails
                            // on a non-numeric value, that first update has already happened.
                            client.SetClientProperty(Int32.Parse(itemFound.propertyValue), "Indexing datasource id", dsInfo.datasourceId.ToString());
                            LogUtil.getLogger().DebugLvl(methodName, 5, "Successfully associated PseudoClient {0} for Datasource Id : {1} and DataSource Name: {2}", itemFound.propertyValue, dsInfo.datasourceId, dsInfo.datasourceName);
                        }
                        catch (Exception ex)
                        {
                            // Any failure in either update is reported with code -1, and the
                            // exception text is appended to the method name.
                            errResp.error = utils.AddMsgError(-1, "Error updating data source property for pseudoclient", methodName + " -- " + ex.Message);
                        }
                    }
                }
                else
                {
                    errResp.error = utils.AddMsgError(-1, "Collection is null or Empty !", methodName);
                }
            }
            return errResp;
        }

        /// <summary>
        /// Does nothing here and always reports false.
        /// </summary>
        public bool createSchedule(DataSourceInfo info, SESchedule schedule, string pseudoClientId)
        {
            return false;
        }

        /// <summary>
        /// Does nothing here and always reports false.
        /// </summary>
        public bool resetSubclientToCoreAssociation(string subclientId)
        {
            return false;
        }

        /// <summary>
        /// Does nothing here and always reports false.
        /// </summary>
        public bool deleteSchedule(string pseudoClientId)
        {
            return false;
        }

    }
}
