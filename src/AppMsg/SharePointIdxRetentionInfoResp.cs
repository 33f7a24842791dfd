/*
 * Holds a subclient's SharePoint site retention lists.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class SharePointIdxRetentionInfoResp
    {
        public CvEntitiesMsg.SubClientEntity subclient;
        public List<SharePointIdxRetentionInfo> spSiteRetentionInfo;
        /// <summary>
        /// Computed: true for any non-null list, even an empty one, unlike
        /// NameValueMap.isvaluesSet.
        /// </summary>
        public bool isspSiteRetentionInfoSet
        {
            get { return spSiteRetentionInfo != null; }
        }
    }
}
