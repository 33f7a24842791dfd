/*
 * Provides the shared base for container types: public entry points check the request's runtime
 * type, then forward create, retrieve, update, delete, access and sharing calls to the
 * dmRestoreBin singleton and return what it yields. Create first rewrites the container name in
 * place so invalid filename characters are replaced before the backend sees it. Subclasses
 * implement the item operations and can use SubmitJob to hand bulk item work to a job builder
 * together with the eventOperation set on the instance. ProcessResult and ProcessResult2 turn
 * result tables into GResultItem lists, overlaying restore status, added time, comment and
 * attribute columns whenever the table carries them.
 */
using DM2ContentIndexingDataContract;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using XmlManagedMsg;
using com.pelvevel.biz.dataService;
using DM2WebDB.ConfigMgr;
using pelvevel.utils;
using com.pelvevel.biz.BulkJobOption;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.container.core
{
    /// <summary>
    /// Base for container implementations; item operations are abstract or return null here unless
    /// a subclass overrides them.
    /// </summary>
    public abstract class Container
    : IContainerOperation
    {
        /// <summary>
        /// Backing store for the string indexer; it must be non-null before the indexer is used,
        /// because both accessors call into it directly.
        /// </summary>
        protected Hashtable containerParams;
        private EventOperation eventOper;

        public enum ContainerProperties
        {
            Name, Id, UserGUID, Entitytype
        }

        /// <summary>
        /// Set to true only by EnableQuitFlag and never cleared by this class, so once set it stays
        /// set for the life of the instance.
        /// </summary>
        protected bool isQuitFlagSet;

        public void EnableQuitFlag()
        {
            GlobalInitializer.getLogger().DebugLvl("Container::EnableQuitFlag", 1,
               " Quit Flag is set ");
            this.isQuitFlagSet = true;
        }


        /// <summary>
        /// SubmitJob passes the backing field to the bulk job builder, so assign this before
        /// submitting bulk item jobs.
        /// </summary>
        public EventOperation eventOperation
        {
            get { return eventOper; }
            set { eventOper = value; }
        }

        public SiteMode CurrentSiteMode { get; set; }

        public object this[string key]
        {
            // Returns null both for an absent key and for a key stored with a null value; callers
            // cannot tell these apart.
            get { 
                if(this.containerParams.ContainsKey(key))
                {
                    return this.containerParams[key];
                }
                return null;
            }

            // The key ends up holding the new value whether or not it existed before; null values
            // are stored as given.
            set {
                if(this.containerParams.ContainsKey(key))
                {
                    this.containerParams.Remove(key);
                }
                this.containerParams[key] = value;
            }
        }
        /// <summary>
        /// Accepts only a ContainerOperationReq; a null or other-typed request is logged and null
        /// is returned without any backend call.
        /// </summary>
        public virtual object create(object containerCreationReq)
        {
            string methodName = "Container:create";
            object response = null;

            if (null != containerCreationReq
                && containerCreationReq is ContainerOperationReq)
            {
                // Sanitize container name, remove invalid filename chars & replace with underscore
                ContainerOperationReq containerOpReq = (ContainerOperationReq)containerCreationReq;
                // A request with no container or a blank name skips sanitizing and goes to the
                // backend unchanged.
                if (containerOpReq != null && containerOpReq.container != null && !string.IsNullOrWhiteSpace(
                    containerOpReq.container.containerName))
                {
                    string sanitized = FileOperation.RemoveInvalidFileNameCharacter(containerOpReq.container.containerName,
                        dmSetting.GetReplaceCharforInvalidFileNameChar(), true);
                    // The log entry and the write-back happen only when sanitizing changed the
                    // name, so valid names are left untouched.
                    if (!containerOpReq.container.containerName.Equals(sanitized))
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1,
                                   "Input container name contains invalid filechar, those characters are replaced,\n\t Input: [{0}], After replacement: [{1}]",
                                   containerOpReq.container.containerName, sanitized);

                        // This should take care of any propagation
                        ((ContainerOperationReq)containerCreationReq).container.containerName = sanitized;
                    }
                }
                // The same request object, now carrying the sanitized name, is sent on, so the
                // caller's instance also sees the new name.
                response = CreateContainer(containerCreationReq);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1,
                   "Unable to process this request as the request object is not of type[{0}]", "ContainerOperationReq");
            }
            return response;

        }
        /// <summary>
        /// Only a GetContainersReq is served; any other input is logged and yields null.
        /// </summary>
        public virtual object retrieve(object containerRetrievalReq)
        {
            string methodName = "Container:retrieve";
            object response = null;

            if (null != containerRetrievalReq
                && containerRetrievalReq is GetContainersReq)
            {
                response = RetrieveContainer(containerRetrievalReq);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1,
                   "Unable to process this request as the request object is not of type[{0}]", "GetContainersReq");
            }
            return response;
        }
        /// <summary>
        /// Takes the same request type as create but skips the name sanitizing step and goes
        /// straight to ModifyContainer.
        /// </summary>
        public virtual object update(object containerUpdateReq)
        {
            string methodName = "Container:update";
            object response = null;

            if (null != containerUpdateReq
                && containerUpdateReq is ContainerOperationReq)
            {
                response = ModifyContainer(containerUpdateReq);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1,
                   "Unable to process this request as the request object is not of type[{0}]", "ContainerOperationReq");
            }
            return response;
        }
        /// <summary>
        /// Only a ContainerDeleteRequest is forwarded; any other input is logged and yields null.
        /// </summary>
        public virtual object delete(object containerToBeDeleted)
        {
            string methodName = "Container:delete";
            object response = null;

            if (null != containerToBeDeleted
                && containerToBeDeleted is ContainerDeleteRequest)
            {
                response = DeleteContainer(containerToBeDeleted);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1,
                   "Unable to process this request as the request object is not of type[{0}]", "ContainerDeleteRequest");
            }
            return response;
        }

      
        /// <summary>
        /// Returns the backend's access decision, or false without a backend call when any input is
        /// missing.
        /// </summary>
        public bool checkContainerAcces(string userGuid, int containerId, int entityType, dmContainer.Container_Access accessType)
        {
            string METHOD_NAME = "Container:checkContainerAcces";
            EvDebugDM2Wrapper _logger = GlobalInitializer.getLogger();
            bool retVal = false;
            // All three inputs must be present: a non-empty guid and ids strictly greater than
            // zero.
            if (!String.IsNullOrEmpty(userGuid) && 0 < containerId && 0 < entityType)
            {
                retVal = dmRestoreBin.instance().checkContainerAcces(userGuid, containerId, entityType, accessType);
            }
            else
            {
                // Collects every bad input for one log line; e.g. userGuid "" with containerId 0
                // and entityType 5 logs "[userGuid,containerId]" and returns false.
                List<string> missingParams = new List<string>();
                if (String.IsNullOrEmpty(userGuid))
                {
                    missingParams.Add("userGuid");
                }
                if (0 >= containerId)
                {
                    missingParams.Add("containerId");
                }
                if (0 >= entityType)
                {
                    missingParams.Add("entityType");
                }
                _logger.DebugLvl(METHOD_NAME, 1, "Unable to check access due to missing inputs: [" + String.Join(",", missingParams) + "]");
            }
            return retVal;
        }

        /// <summary>
        /// Subclasses must supply adding, deleting, listing, updating and bulk deletion of items;
        /// the virtual item methods below return null unless overridden.
        /// </summary>
        public abstract GenericResp AddITems(ContainerItemOpearationReq addItemsReq);

        public virtual GenericResp AddItemsMetadataOnly(ContainerItemOpearationReq addItemReq)
        {
            return null;
        }

        public abstract GenericResp DeleteItems(ContainerItemOpearationReq deleteItemReq);

        public abstract GetContainerItemResp GetItems(GetContainerItemReq containerReq);

        public virtual CVSearchResp GetItems(CVSearchReq request)
        {
            return null;
        }

        public abstract GenericResp UpdateItem(ContainerItemOpearationReq updateItemReq);

        public abstract GenericResp DeleteContainerItems(ContainerDeleteRequest deletionReq);

        public virtual GetContainerItemResp GetEntityItems(GetContainerItemReq pagingContainerReq)
        {
            return null;
        }

        /// <summary>
        /// Fetches share details from the backend and drops the caller's own entry before
        /// returning.
        /// </summary>
        public GetUserAndGroupListForSharingResp getSharedObjectsOnEntity(GetUserAndGroupListForSharingReq req)
        {
            string METHOD_NAME = "Container:getSharedObjectsForEntity";
            GetUserAndGroupListForSharingResp response = null;
            if (null != req)
            {
                response = (GetUserAndGroupListForSharingResp)dmRestoreBin.instance().getSharedUserAndGroupsOnEntity(req);
                // A null backend response or missing capability list is returned as is, without
                // trimming.
                if (null != response && null != response.shareUserAndGroupCapabilityList
                && null != response.shareUserAndGroupCapabilityList.userDetailsAndCapabilities)
                {
                    // The match ignores case, and only the first matching entry is removed if
                    // several share the caller's guid.
                    UserDetailsAndCapabilities ownerEntry = response.shareUserAndGroupCapabilityList.userDetailsAndCapabilities.FirstOrDefault(
                        p => string.Equals(p.userGuid, req.userGuid, StringComparison.OrdinalIgnoreCase));
                    if (null != ownerEntry)
                    {
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 5, "Removed explicit owner entry from share details as caller know it already");
                        response.shareUserAndGroupCapabilityList.userDetailsAndCapabilities.Remove(ownerEntry);
                    }
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Failed to service the request as the request object was null");
                // A null request gets an empty response object rather than null, unlike a null
                // backend result, which passes through.
                response = new GetUserAndGroupListForSharingResp();
            }
            return response;
        }

        /// <summary>
        /// Forwards share changes to the backend; a null request is logged and answered with an
        /// empty GenericResp.
        /// </summary>
        public GenericResp setSharedObjectsOnEntity(UpdateShareCapabilitiesOperationReq req)
        {
            string METHOD_NAME = "Container:setSharedObjectsOnEntity";
            GenericResp response = null;
            if (null != req)
            {
                response = (GenericResp)dmRestoreBin.instance().setSharedUserAndGroupsOnEntity(req);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Failed to service the request as the request object was null");
                response = new GenericResp();
            }
            return response;
        }

        /// <summary>
        /// Passes the site mode through to the backend lookup; a null request yields an empty
        /// response object.
        /// </summary>
        public GetAllUserAndGroupListResp getUserAndUserGroupsForSharing(GetAllUserAndGroupListReq req, SiteMode mode)
        {
            string METHOD_NAME = "Container:getUserAndUserGroupsForSharing";
            GetAllUserAndGroupListResp response = null;
            if (null != req)
            {
                response = (GetAllUserAndGroupListResp)dmRestoreBin.instance().getUserAndUserGroupsForSharing(req, mode);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Failed to service the request as the request object was null");
                response = new GetAllUserAndGroupListResp();
            }
            return response;
        }
        /// <summary>
        /// Any exception from the backend is logged and swallowed, so null here can mean either
        /// failure or a null backend result.
        /// </summary>
        protected object DeleteContainer(object deletionReq)
        {
            string METHODNAME = "Container:DeleteContainer";
            Object response = null;
            try
            {
                response = dmRestoreBin.instance().DeleteContainerReq(deletionReq);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(METHODNAME, e);
            }
            return response;
        }

        /// <summary>
        /// Same exception handling as DeleteContainer: log, swallow and return null.
        /// </summary>
        protected object CreateContainer(object modificationReq)
        {
            string METHODNAME = "Container:CreateContainer";
            Object response = null;
            try
            {
                response = dmRestoreBin.instance().CreateContainerReq(modificationReq);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(METHODNAME, e);
            }
            return response;
        }

        /// <summary>
        /// Routes the request to the backend's CreateContainerReq call; exceptions are logged and
        /// null is returned.
        /// </summary>
        protected object ModifyContainer(object modificationReq)
        {
            string METHODNAME = "Container:ModifyContainer";
            Object response = null;
            try
            {
                response = dmRestoreBin.instance().CreateContainerReq(modificationReq);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(METHODNAME, e);
            }
            return response;
        }

        /// <summary>
        /// Lists containers through the backend; errors are logged and turn into a null response.
        /// </summary>
        protected object RetrieveContainer(object containerRetrievalReq)
        {
            string METHODNAME = "Container:RetrieveContainer";
            Object response = null;
            try
            {
                response = dmRestoreBin.instance().GetContainerList(containerRetrievalReq);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(METHODNAME, e);
            }
            return response;
        }

        /// <summary>
        /// No input checks and no try block, so backend exceptions reach the caller, unlike the
        /// other wrappers here.
        /// </summary>
        public int GetCount(int entityType, string userGuid)
        {
            return dmRestoreBin.instance().GetContainerCount(entityType, userGuid);
        }

        /// <summary>
        /// Always returns a response: either the builder's GenericResp or a new one carrying error
        /// 1007.
        /// </summary>
        protected GenericResp SubmitJob(BulkJobCreateReqFactory.BulkOperationType operType, ContainerItemOpearationReq addItemReq)
        {
            // The log tag embeds the operation name, e.g. "SubmitJob(X)" for a value X.
            string method_name = string.Format("SubmitJob({0})", operType.ToString());

            IBulkJobCreateReq bulkJobCreateReq = BulkJobCreateReqFactory.GetObject(operType);

            GenericResp jobSubmissionResp = null;
            Object request = null;
            if (null != bulkJobCreateReq)
            {
                request = bulkJobCreateReq.SubmitJob(addItemReq, eventOper);
                // A builder result that is null or not a GenericResp is treated as a failed
                // submission.
                if (null != request && request is GenericResp)
                {
                    jobSubmissionResp = (request as GenericResp);
                }
            }
            else
                GlobalInitializer.getLogger().DebugLvl(method_name, 1, "Could not create object for submitting bulk job request");

            // Covers both a missing builder and an unusable result, so callers can always inspect
            // errList.
            if (null == jobSubmissionResp)
            {
                jobSubmissionResp = new GenericResp();
                jobSubmissionResp.errList = new List<Error>();
                jobSubmissionResp.errList.Add(common.utils.AddError(1007, "Job could not be submitted, check logs for more info", method_name));
            }

            return jobSubmissionResp;
        }

        private string GetSearchResultItemKey(string containerGuid, string contentId)
        {
            return (containerGuid.ToUpper()) + "_" + (contentId.ToUpper());
        }

        /// <summary>
        /// Concatenates items from every table in order; an empty data set gives an empty list, not
        /// null.
        /// </summary>
        protected GResultItems ProcessResultSet(System.Data.DataSet dataSet)
        {
            GResultItems response = new GResultItems();
            response.resultItem = new List<GResultItem>();
            foreach (System.Data.DataTable dt in dataSet.Tables)
            {
                GResultItems result = ProcessResult(dt);
                // ProcessResult returns null for empty tables, and those are skipped.
                if (null != result && null != result.resultItem && 0 < result.resultItem.Count)
                {
                    response.resultItem.AddRange(result.resultItem);
                }
            }
            return response;
        }

        /// <summary>
        /// Decodes each row's INFO XML into a GResultItem and overlays optional columns; returns
        /// null when the table is null or has no rows.
        /// </summary>
        protected GResultItems ProcessResult(System.Data.DataTable dt)
        {
            string METHODNAME = "Container::ProcessResult";
            GResultItems response = null;
            if (null != dt
                && null != dt.Rows
                && 0 < dt.Rows.Count)
            {
                response = new GResultItems();
                response.resultItem = new List<GResultItem>();

                bool bRestoreStatusAvail = false;
                bool bModSinceAvail = false;
                bool bAttributeAvail = false;
                bool bCommentAvail = false;
                bool bResultSetIdAvail = false;
                // Column presence is checked once per table so each row only reads columns that
                // exist.
                bRestoreStatusAvail = dt.Columns.Contains(dmResultSet.Columns.RESTORE_STATUS.ToString());
                bModSinceAvail = dt.Columns.Contains(dmResultSet.Columns.DIRECTORY_MODTIME.ToString());
                bAttributeAvail = dt.Columns.Contains(dmResultSet.Columns.ATTRIBUTE.ToString());
                bCommentAvail = dt.Columns.Contains(dmResultSet.MetaDataColumns.COMMENT.ToString());
                bResultSetIdAvail = dt.Columns.Contains(dmResultSet.Columns.ID.ToString());

                foreach (DataRow dr in dt.Rows)
                {
                    // INFO is read without a presence check, so the table must have that column.
                    string resultItemXML = dr[dmResultSet.Columns.INFO.ToString()].ToString();

                    GResultItem resultItem = null;
                    try
                    {
                        // A row whose XML cannot be decoded is logged with its ID when available
                        // and then dropped, because resultItem stays null.
                        resultItem = (GResultItem)XMLDecoder.ReadXml(resultItemXML,
                                                null, "DM2ContentIndexingDataContract", "IMWSDataContract");
                    }
                    catch (Exception e)
                    {
                        GlobalInitializer.getLogger().logException(METHODNAME, e);
                        GlobalInitializer.getLogger().Error(METHODNAME, "Deserialization exception occurred for ResultSetId [{0}] and ResultSet [{1}]",
                            (bResultSetIdAvail) ? dr.Field<string>(dmResultSet.Columns.ID.ToString()) : "Empty", resultItemXML);
                    }

                    if (null != resultItem)
                    {
                        if (bResultSetIdAvail)
                        {
                            string resulSetId = dr.Field<string>(dmResultSet.Columns.ID.ToString());
                            // A blank ID keeps whatever ResultItemID the XML carried.
                            if (!string.IsNullOrEmpty(resulSetId) && !string.IsNullOrWhiteSpace(resulSetId))
                            {
                                resultItem.ResultItemID = resulSetId;
                            }
                        }
                        // Client name is filled from the client id only when the decoded item
                        // lacks one and the id is positive.
                        if (resultItem.clientId > 0 && string.IsNullOrEmpty(resultItem.clientName))
                        {
                            resultItem.clientName = ClientItemImpl.getClientName((uint)resultItem.clientId);
                        }
                        if (bRestoreStatusAvail)
                        {
                            // A null restore status becomes 0.
                            resultItem.restoreStatus = dr.Field<int?>(dmResultSet.Columns.RESTORE_STATUS.ToString()).GetValueOrDefault();
                        }
                        if (bModSinceAvail)
                        {
                            // A null time falls back to DateTime.MinValue before conversion to
                            // Unix time.
                            DateTime modTime = dr.Field<DateTime?>(dmResultSet.Columns.DIRECTORY_MODTIME.ToString()) ?? DateTime.MinValue;
                            resultItem.itemAddedTime = (long)WebUtilities.getUnixTimeFromDateTime(modTime);
                        }
                        if (bCommentAvail)
                        {
                            // The comment column overrides any comment from the XML; null becomes
                            // an empty string.
                            if (null == resultItem.metaData)
                            {
                                resultItem.metaData = new GResultItemMetaData();
                            }
                            resultItem.metaData.comment = dr.Field<string>(dmResultSet.MetaDataColumns.COMMENT.ToString()) ?? string.Empty;
                        }
                        if (bAttributeAvail)
                        {
                            if (null == resultItem.customProperties)
                            {
                                resultItem.customProperties = new NameValueMaps();
                            }
                            if (null == resultItem.customProperties.nameValues)
                            {
                                resultItem.customProperties.nameValues = new List<NameValueMap>();
                            }
                            // The attribute is appended as a name-value pair named after the
                            // column, with its integer value as text; a null becomes "0".
                            NameValueMap nvm = new NameValueMap();
                            nvm.name = dmResultSet.Columns.ATTRIBUTE.ToString();
                            nvm.value = Convert.ToString(dr.Field<int?>(dmResultSet.Columns.ATTRIBUTE.ToString()).GetValueOrDefault());
                            resultItem.customProperties.nameValues.Add(nvm);
                        }
                        response.resultItem.Add(resultItem);
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// True when bit 1 or bit 2 is set; e.g. 3 and 2 give true, 4 gives false.
        /// </summary>
        public static bool DataCouldBeInReviewSetIndex(int attr)
        {
            return ((attr & 1) == 1) || ((attr & 2) == 2);
        }

        /// <summary>
        /// Builds items for review set rows, preferring the indexed search result for each
        /// documentID and falling back to the row itself, then overlays the same optional columns
        /// as ProcessResult.
        /// </summary>
        protected GResultItems ProcessResult2(int containerId, System.Data.DataTable dt, int downloadAttribute)
        {
            GResultItems response = null;
            if (null != dt
                && null != dt.Rows
                && 0 < dt.Rows.Count)
            {
                response = new GResultItems();
                response.resultItem = new List<GResultItem>();

                bool bRestoreStatusAvailOrig = false;
                bool bAddedTimeAvailOrig = false;
                bool bCommentAvailOrig = false;
                bool bAttributeAvailOrig = false;
                bRestoreStatusAvailOrig = dt.Columns.Contains(dmResultSet.Columns.RESTORE_STATUS.ToString());
                bAddedTimeAvailOrig = dt.Columns.Contains(dmResultSet.Columns.DIRECTORY_MODTIME.ToString());
                bCommentAvailOrig = dt.Columns.Contains(dmResultSet.MetaDataColumns.COMMENT.ToString());
                bAttributeAvailOrig = dt.Columns.Contains(dmResultSet.Columns.ATTRIBUTE.ToString());

                ReviewSetIndexStore rsiStore = new ReviewSetIndexStore();

                // Requires a documentID column; the search request covers every row's id and is
                // built even when the search is then skipped.
                CVSearchReq rsReq = common.utils.ConvertSearchReq(ReviewSetSearchImpl.GetSearchRequest(dt.AsEnumerable().Select(r => r.Field<string>("documentID")).ToList(), containerId, false));

                Dictionary<string, GResultItem> docIdInfoMap = new Dictionary<string, GResultItem>();
                CVSearchResp rsSearchResp = null;
                bool bFoundDocIdSearchInDB = false;
                try
                {
                    // The index is searched only when downloadAttribute passes
                    // DataCouldBeInReviewSetIndex; otherwise every item comes from the rows.
                    if (DataCouldBeInReviewSetIndex(downloadAttribute))
                    {
                        bFoundDocIdSearchInDB = true;
                        rsSearchResp = rsiStore.GetItems(rsReq);
                    }
                }
                catch (Exception ex)
                {
                    // Search failure is fatal only when bit 1 is set; e.g. attribute 2 swallows
                    // the error and falls back to row data, attribute 3 rethrows.
                    if ((downloadAttribute & 1) == 1)
                    {
                        GlobalInitializer.getLogger().Error("ProcessResult2", "Error fetching details of items from original review set core using which original export was done.");
                        GlobalInitializer.getLogger().logException("ProcessResult2", ex);
                        throw;
                    }
                }

                if (null != rsSearchResp && null != rsSearchResp.searchResult && null != rsSearchResp.searchResult.resultItem)
                {
                    foreach (GResultItem r in rsSearchResp.searchResult.resultItem)
                    {
                        string searchResItemDocId = r.documentId;
                        // The first hit for a documentId wins; later duplicates are only logged.
                        if (docIdInfoMap.ContainsKey(searchResItemDocId))
                        {
                            GlobalInitializer.getLogger().DebugLvl("ProcessResult2", 2, "Duplicate documentId [{0}] found in search result.", searchResItemDocId);
                        }
                        else
                        {
                            docIdInfoMap.Add(searchResItemDocId, r);
                        }
                    }
                }

                ReviewSetResultItemPopulateHelper helper = new ReviewSetResultItemPopulateHelper();
                foreach (DataRow drat in dt.Rows)
                {
                    string docId = drat["documentID"].ToString();
                    GResultItem resultItem = null;
                    // Rows whose documentID matches a hit reuse that search object, so the
                    // overlays below modify it directly.
                    if (docIdInfoMap.ContainsKey(docId))
                    {
                        GlobalInitializer.getLogger().DebugLvl("ProcessResult2", 10, "GResultItem DocId: [{0}] found in search result.", docId);
                        resultItem = docIdInfoMap[docId];
                    }
                    else
                    {
                        // The miss is logged only when a search actually ran, since otherwise
                        // every row is expected to miss.
                        if (bFoundDocIdSearchInDB)
                        {
                            GlobalInitializer.getLogger().DebugLvl("ProcessResult2", 1, "Did not find GResultItem from search. DocId: [{0}]. Using data from DB to populate item.", docId);
                        }
                        // The helper builds the item from the row's own columns.
                        resultItem = helper.BuildResultItem(drat);
                    }

                    // From here on every item, from search or row, gets the same client name,
                    // status, time, comment and attribute overlays as in ProcessResult.
                    if (resultItem.clientId > 0 && string.IsNullOrEmpty(resultItem.clientName))
                    {
                        resultItem.clientName = ClientItemImpl.getClientName((uint)resultItem.clientId);
                    }
                    if (bRestoreStatusAvailOrig)
                    {
                        resultItem.restoreStatus = drat.Field<int?>(dmResultSet.Columns.RESTORE_STATUS.ToString()).GetValueOrDefault();
                    }
                    if (bAddedTimeAvailOrig)
                    {
                        DateTime modTime = drat.Field<DateTime?>(dmResultSet.Columns.DIRECTORY_MODTIME.ToString()) ?? DateTime.MinValue;
                        resultItem.itemAddedTime = (long)WebUtilities.getUnixTimeFromDateTime(modTime);
                    }
                    if (bCommentAvailOrig)
                    {
                        if (null == resultItem.metaData)
                        {
                            resultItem.metaData = new GResultItemMetaData();
                        }
                        resultItem.metaData.comment = drat.Field<string>(dmResultSet.MetaDataColumns.COMMENT.ToString()) ?? string.Empty;
                    }
                    if (bAttributeAvailOrig)
                    {
                        if (null == resultItem.customProperties)
                        {
                            resultItem.customProperties = new NameValueMaps();
                        }
                        if (null == resultItem.customProperties.nameValues)
                        {
                            resultItem.customProperties.nameValues = new List<NameValueMap>();
                        }
                        NameValueMap nvm = new NameValueMap();
                        nvm.name = dmResultSet.Columns.ATTRIBUTE.ToString();
                        nvm.value = Convert.ToString(drat.Field<int?>(dmResultSet.Columns.ATTRIBUTE.ToString()).GetValueOrDefault());
                        resultItem.customProperties.nameValues.Add(nvm);
                    }
                    // Each row contributes exactly one item, so the output keeps the row order and
                    // count.
                    response.resultItem.Add(resultItem);
                }
            }
            return response;
        }
    }
}
