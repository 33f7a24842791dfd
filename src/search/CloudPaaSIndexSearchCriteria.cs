/*
 * Search criteria for CloudPaaS items. It reuses the file-system criteria, but sends queries to
 * the CloudPaaS query layer and asks for the CloudPaaS attributes as result fields.
 */
namespace com.pelvevel.biz.search
{
    using System;
    using System.Collections.Generic;
    using global::com.pelvevel.biz.docmgr;
    using global::com.pelvevel.biz.legacy;
    using global::com.pelvevel.biz.search;
    using global::com.pelvevel.biz.useractions;
    using global::com.pelvevel.biz.useractions.indexmanagement;
    using Pelvevel.InfoRetrieval;
    using DM2ContentIndexingMsg;


    public class CloudPaaSIndexSearchCriteria : FSIndexSearchCriteria
    {
            public CloudPaaSIndexSearchCriteria(int apid, List<DM2ContentIndexingMsg.CIServer> listOfCIServer)
                : base(apid, listOfCIServer)
            {
            }
            public CloudPaaSIndexSearchCriteria()
            {
            }

            /// <summary>
            /// Chooses the query layer that the base class sends the search to.
            /// </summary>
            protected internal override QueryLayerType GetQueryLayerType()
            {
                return QueryLayerType.EvancciCloudPaaS;
            }

            /// <summary>
            /// Rebuilds the requested field list from scratch on each call. When
            /// restrictedFieldList is set, the list already on QueryLayer is left as it is.
            /// Clearing rather than appending keeps repeated calls from adding duplicate names.
            /// </summary>
            protected override void AddResultFieldNames()
            {
                if (restrictedFieldList)
                {
                    return;
                }
                if (QueryLayer.Fields == null)
                {
                    QueryLayer.Fields = new List<String>();
                }
                else
                {
                    QueryLayer.Fields.Clear();
                }

                // Each name must match a key written by
                // CloudPaaSActionLogFileParser.SetAttributesForAddItem; Region, for example, holds
                // the item's location.
                QueryLayer.Fields.Add("DATA_TYPE");
                QueryLayer.Fields.Add("AFILEID");
                QueryLayer.Fields.Add("JOBID");
                QueryLayer.Fields.Add("SIZE_ON_DISK");
                // The parser writes metadata under IdxMetaData, so this name must match it.
                QueryLayer.Fields.Add("IdxMetaData");
                QueryLayer.Fields.Add("BackupStartTime");
                QueryLayer.Fields.Add("BackupEndTime");
                QueryLayer.Fields.Add("IdxFlags");
                QueryLayer.Fields.Add("BackupStatus");
                QueryLayer.Fields.Add("BackupTag");
                QueryLayer.Fields.Add("BackupTagOCID");
                QueryLayer.Fields.Add("CompartmentName");
                QueryLayer.Fields.Add("CompartmentOCID");
                QueryLayer.Fields.Add("CreatedBy");
                QueryLayer.Fields.Add("DBHomeName");
                QueryLayer.Fields.Add("DBHomeOCID");
                QueryLayer.Fields.Add("DBNodeName");
                QueryLayer.Fields.Add("DBNodeOCID");
                QueryLayer.Fields.Add("DBSystemName");
                QueryLayer.Fields.Add("DBSystemOCID");
                QueryLayer.Fields.Add("KeepForever");
                QueryLayer.Fields.Add("IdentityDomain");
                QueryLayer.Fields.Add("IsExternal");
                QueryLayer.Fields.Add("LocalCopy");
                QueryLayer.Fields.Add("Region");
                QueryLayer.Fields.Add("ServiceName");
                QueryLayer.Fields.Add("ServiceOCID");

            }

    }
}
