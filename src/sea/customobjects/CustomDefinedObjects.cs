/*
 * Plain data holders, with no logic, that pair each search view with its datasource record and
 * wrap lists of those pairs with an error field for responses and federated advanced search.
 */
using com.pelvevel.biz.sea.DCubeDataContract;
using System.Collections.Generic;

namespace com.pelvevel.biz.sea.customobjects
{
    public class CustomDefinedObjects
    {
    }

    public class CustomSearchViewGenericResp
    {
        public List<CustomSearchViewObj> searchViewList;
        public DM2ContentIndexingMsg.Error error;
    }

    public class CustomSearchViewObj
    {
        public DM2ContentIndexingMsg.SESearchView searchview;
        /// <summary>
        /// Reuses the datasource record from DCubeDataContract, which carries the core name, ids
        /// and attributes.
        /// </summary>
        public DataSourceInfo datasourceInfo;
    }

    public class FederatedAdvanceSearchInfo
    {
        public string federateSearchName;
        public int federateSearchId;
        public int dataSourceId;

        // Used in search request.
        public List<CustomSearchViewObj> searchViewList;

        public DM2ContentIndexingMsg.Error error;
    }

}
