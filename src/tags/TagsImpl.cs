/*
 * Reads and changes tags on result items. GetAllTags and GetWorkFlowContainer go through
 * GetAllTagsInfo, which lists the user's tag-set containers and collects the items of each
 * name-matching container into its own TagSetList. SaveTags checks the tagging license and the
 * input, then routes each operation to performSolrTagOperation when tag filtering is enabled in
 * settings, and otherwise to performTagOperation, which writes item ids to a dmBulkInsert file for
 * dmTagging. Both paths choose between select-all, an explicit item list and a filter-driven page
 * walk using isSelectAll and isFilterExists. Failures come back as GenericResp error lists rather
 * than as exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.container;
using com.pelvevel.biz.container.type;
using com.pelvevel.biz.DM2Audit;
using com.pelvevel.biz.legacy;
using CommonDataContract;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using static DM2WebDB.dmInterface;
using static DM2WebDB.dmResultSet;
using pelvevel.utils;
using static com.pelvevel.biz.common.utils;

namespace com.pelvevel.biz.tags
{
    public class TagsImpl
    {
        /// <summary>
        /// EVERBOSE is the DebugLvl level for detailed traces and INFO the level for summary
        /// messages.
        /// </summary>
        private const int EVERBOSE = 10, INFO = 1;
        #region Public Methods
        /*
		* This method gets all available tags for current user
		* Version
		* 0.0 Initial Version
       */
        public GetAllContainerResp GetAllTags(GetContainersReq request)
        {
            // A null set name means no name filter, so every tag-set container returned for the
            // user is included.
            return GetAllTagsInfo(request, null);
        }

        /*
		* This method gets all available tags for current user
		* Version
		* 0.0 Initial Version
       */
        public GetAllContainerResp GetAllTags(GetContainersReq request, string containerSetName)
        {
            // The name is used as an exact, case-sensitive match on each container's name.
            return GetAllTagsInfo(request, containerSetName);
        }

        /*
        * This method gets work flow container for current user
        * Version
        * 0.0 Initial Version
        */
        public GetAllContainerResp GetWorkFlowContainer(string userGuid)
        {
            GetAllContainerResp response = new GetAllContainerResp();
            GetContainersReq request = new GetContainersReq();
            // GetAllTagsInfo resets attribute and getContainerOptions to these same values, so
            // entityType and userGuid are what shape the query.
            request.entityType = DM2EntityType.DMEntityTypeTagSetContainer;
            request.userGuid = userGuid;
            request.attribute = new AttributeFlag();
            request.getContainerOptions = DM2GetEntityOptions.DMGetEntityOptionsNone;
            // Only containers whose name equals "Work Flow" exactly are kept.
            return GetAllTagsInfo(request, "Work Flow");
        }
        #endregion Public Methods

        #region Private Methods
        /*
		* This method gets all available tags from database
		* Version
		* 0.0 Initial Version
        */
        private GetAllContainerResp GetAllTagsInfo(GetContainersReq request, string containerSetName)
        {
            // Errors are only logged and never returned, so callers get an empty listOftagSetList
            // both when the user has no tag sets and when a lookup fails.
            var response = new GetAllContainerResp();
            try
            {
                response.listOftagSetList = new List<TagSetList>();
                TagSetList tagSetlist = null;
                ContainerManagement cntMgr = new ContainerManagement();
                // The caller's request object is changed in place before the container query.
                request.attribute = new AttributeFlag();
                request.getContainerOptions = DM2GetEntityOptions.DMGetEntityOptionsNone;
                GetContainersResp getContainersResp = cntMgr.getContainers(request);
                // A null response, a null list and zero containers all take the else branch, which
                // only logs.
                if (getContainersResp is not null && getContainersResp.containers != null && getContainersResp.containers.Count > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl(nameof(TagsImpl) + "::" + nameof(GetAllTagsInfo), 3, "Total number of tagset found : [{0}]", getContainersResp.containers.Count);
                    foreach (Container item in getContainersResp.containers)
                    {
                        // With a set name given, containers with any other name are skipped
                        // without fetching their items.
                        if (containerSetName == null || containerSetName == item.containerName)
                        {
                            // tagSetlist is passed by ref and reassigned inside GetTagInfo for
                            // each container, so every appended TagSetList is a separate object.
                            GetTagInfo(ref tagSetlist, ref request, ref response, ref cntMgr, item);
                        }
                    }
                }
                else
                {
                    #region Notify no TagSets Found
                    GlobalInitializer.getLogger().DebugLvl(nameof(TagsImpl) + "::" + nameof(GetAllTagsInfo), 3, "No TagSet found for this user[{0}]", request is not null && !string.IsNullOrEmpty(request.userGuid) ? request.userGuid : "Null/Empty");
                    #endregion Notify no TagSets Found
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(nameof(TagsImpl) + "::" + nameof(GetAllTagsInfo), ex);
            }
            return response;
        }
        
        /*
		* This method gets tag associated with given tagset
		* Version
		* 0.0 Initial Version
        */
        private void GetTagInfo(ref TagSetList tagSetlist, ref GetContainersReq request, ref GetAllContainerResp response, ref ContainerManagement cntMgr, Container item)
        {
            try
            {
                // A new TagSetList is created on each call, so entries already added to response
                // are never overwritten.
                tagSetlist = new TagSetList();
                GetContainerItemReq tagItemReq = new GetContainerItemReq();
                ContainerOperationReq ctnOpgreq;
                // The item request keeps the caller's user and entity type but targets only this
                // one container.
                tagItemReq.containerOpReq = ctnOpgreq = new();
                ctnOpgreq.userGuid = request.userGuid;
                ctnOpgreq.entityType = request.entityType;
                ctnOpgreq.container = item;
                GetContainerItemResp getContainerItemResp = cntMgr.GetItems(tagItemReq);
                // A container whose item lookup returns nothing adds no entry, so the response can
                // hold fewer TagSetLists than matching containers.
                if (getContainerItemResp != null && getContainerItemResp.tagSetsAndItems != null && getContainerItemResp.tagSetsAndItems.Count > 0)
                {
                    getContainerItemResp.tagSetsAndItems[0].container = item;//Added this line purposefully to avoid client side changes
                    tagSetlist.tagSetsAndItems = getContainerItemResp.tagSetsAndItems;
                    response.listOftagSetList.Add(tagSetlist);
                }
                else if (VERBOSE)
                {
                    // The item request is serialized only at verbose level, because this branch
                    // runs only when VERBOSE is set.
                    GlobalInitializer.getLogger().DebugLvl(nameof(TagsImpl) + "::" + nameof(GetTagInfo), EVERBOSE, "GetContainerItemResp or the tagSetsAndItems in it is null for the itemRequest : [{0}]", EncodeWrapper(tagItemReq));
                }
            }
            catch (Exception ex)
            {
                // An exception for one container is logged and swallowed, so the loop in
                // GetAllTagsInfo continues with the next container.
                GlobalInitializer.getLogger().logException(nameof(TagsImpl) + "::" + nameof(GetTagInfo), ex);
            }
        }

        /*
		* This method Saves tag to select item(s)
		* Version
		* 0.0 Initial Version
       */
        public GenericResp SaveTags(SaveTagReq request)
        {
            string source = nameof(TagsImpl) + ":" + nameof(SaveTags);

            GenericResp response = null;
            try
            {
                if (VERBOSE)
                {
                    GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Request Received : {0}", EncodeWrapper(request));
                }

                // The license is checked before the request is validated, so a missing license
                // gives error 3504 even for a null request.
                var taggingLicenseValid = new dmTagging().IsTaggingLicenseValid();
                if (!taggingLicenseValid)
                {
                    var message = "Operation failed because valid Tagging license not available on Server.";
                    GlobalInitializer.getLogger().DebugLvl(source, 1, message);
                    var resp = new GenericResp { errList = new List<Error> { AddError(3504, message, source) } };
                    return resp;
                }

                // A null request or container gives error 3503; everything below dereferences
                // request.container.
                if (request == null || request.container == null)
                {
                    response = new GenericResp();
                    response.errList = new List<Error>();
                    response.errList.Add(AddError(3503, "Tag Operation failed due to inadequate input supplied.", source));
                    GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Save tag request is :[{0}]. Container in save tag request is [{1}]", (request == null ? "null" : "not null"), (request != null && request.container != null ? "not null" : "null"));
                    return response;
                }
                // For a container view, the operation is repeated once per review set. Those are
                // the ids in reviewSetIdList, or every container GUID the user has from
                // dmContainer when that list is empty or missing.
                if (request.container.isContainerView)
                {
                    string[] selectReviewSets = null;
                    if (request.reviewSetIdList != null && request.reviewSetIdList.Count > 0)
                        selectReviewSets = request.reviewSetIdList.ToArray();
                    if (selectReviewSets is null || selectReviewSets.Length == 0)
                        selectReviewSets = dmContainer.getContainerListAsStrings(request.userGuid);
                    if (selectReviewSets is not null && selectReviewSets.Length > 0)
                    {
                        foreach (string reviewGuid in selectReviewSets)
                        {
                            // The tag-filtering setting is read again on every pass of the loop.
                            if (dmSetting.IsEnableTagFiltering())
                            {
                                response = performSolrTagOperation(request, request.container.containerGuid);
                            }
                            else
                            {
                                response = performTagOperation(request, reviewGuid);
                            }
                            // The first pass that returns errors stops the loop and its response
                            // is returned; otherwise response holds the last pass's result. If no
                            // review sets are found, no pass runs and null is returned.
                            if (response?.errList?.Count > 0)
                            {
                                return response;
                            }
                        }
                    }
                }
                else
                {
                    // A plain container gets a single operation on its own GUID, through Solr when
                    // tag filtering is enabled.
                    if(dmSetting.IsEnableTagFiltering()){
                        response = performSolrTagOperation(request, request.container.containerGuid);
                    }
                    else{
                        response = performTagOperation(request, request.container.containerGuid);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(source, ex);
                // An unexpected exception becomes error 1003 carrying the full exception text,
                // while the inner methods store only ex.Message.
                response = new()
                {
                    errList = new()
                    {
                        new() { errorCode = 1003, errLogMessage = ex.ToString() }
                    }
                };
            }
            if (VERBOSE)
            {
                GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Response Sent : {0}", EncodeWrapper(response));
            }
            return response;
        }

        /// <summary>
        /// Select-all calls the dmTagging OnAllItems methods directly on the container. Otherwise
        /// item ids go into a dmBulkInsert file, either from the explicit result items or from
        /// populateItemsForFilter, and the file path is handed to the OnSelectedItems methods.
        /// Every path that leaves stat false ends with error 3500.
        /// </summary>
        private GenericResp performTagOperation(SaveTagReq request, string containerGuid)
        {
            string source = nameof(TagsImpl) + ":" + nameof(performTagOperation);
            GenericResp resp = new GenericResp();
            try
            {
                bool stat = false;
                // hasFilter is set only when collecting items through the filter failed; it then
                // skips the tag call, so stat stays false.
                bool hasFilter = false;
                // Throws if request.tags is null; the outer catch then logs it and returns a
                // response with error 1003.
                ArrayList tags = getListOfTags(request.tags);
                bool forceSync = request.forceSync;
                var tagitf= global::DM2WebDB.dmTagging.instance();
                if (isSelectAll(request)) //For Select All case
                {
                    // Select-all means no result items and no active filter; the audit entry is
                    // written before the operation, with the select-all flag true.
                    new Audit().taggingAudit(request, true);
                    if (request.operationType == OperationType.DMOperationTagAdd)
                    {
                        // syncWithCI and forceSync are passed through unchanged, together with the
                        // current fast-server cloud id fetched for this call.
                        stat = tagitf.AddTagsOnAllItems(containerGuid, request.userGuid, tags, request.syncWithCI, getCurrentFastServerCloudID(), forceSync);
                        GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Adding all tags returned [{0}]", stat);
                        GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "RestoreBinID :[{0}]", containerGuid);
                        GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Logged in User :[{0}]", request.userGuid);
                        GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Number of tags :[{0}]", tags != null ? tags.Count : 0);
                    }
                    else if (request.operationType == OperationType.DMOperationTagRemove)
                    {
                        stat = tagitf.RemoveTagsOnAllItems(containerGuid, request.userGuid, tags, request.syncWithCI, getCurrentFastServerCloudID(), forceSync);
                        GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Removing all tags returned [{0}]", stat);
                        GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "RestoreBinID :[{0}]", containerGuid);
                        GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Logged in User :[{0}]", request.userGuid);
                        GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Number of tags :[{0}]", tags != null ? tags.Count : 0);
                    }
                    else
                    {
                        // An unsupported operation leaves stat false, so the status check below
                        // replaces this 3501 list with a fresh list holding only 3500.
                        resp.errList = new List<Error>();
                        resp.errList.Add(AddError(3501, "This tag operation does not supported.", source));
                    }
                }
                else //For select case (NOT for Select All case)
                {
                    // The bulk file is initialized before any id is written and closed before its
                    // FileNameWithPath is passed to dmTagging.
                    DM2WebDB.dmBulkInsert dmBulkInsert = new DM2WebDB.dmBulkInsert(request.userGuid);
                    dmBulkInsert.initialize();
                    if (!isFilterExists(request))
                    {
                        // Each explicit result item contributes its ResultItemID; the audit runs
                        // only after all ids are written.
                        for (int i = 0; i < request.items.resultItem.Count; i++)
                        {
                            GResultItem item = request.items.resultItem[i];
                            dmBulkInsert.setValuesOnFile(item.ResultItemID);
                        }
                        new Audit().taggingAudit(request, false);
                        dmBulkInsert.close();
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Filter is enabled. ResultItems will retrieved based on filter");
                        // Null lists with false select bulk-insert mode, so populateItemsForFilter
                        // writes the documentId of each filtered item into this file.
                        var filterresp = populateItemsForFilter(dmBulkInsert, request, null, null, null, false);
                        dmBulkInsert.close();
                        // The file is closed even when the walk fails; a failed walk is logged,
                        // skips tagging and writes no audit entry.
                        if (filterresp != null && filterresp.errList != null && filterresp.errList.Count > 0)
                        {
                            GlobalInitializer.getLogger().DebugLvl(source, 1, " ***Error*** : [{0}]", EncodeWrapper(filterresp));
                            hasFilter = true;
                            stat = false;
                        }
                        else
                        {
                            new Audit().taggingAudit(request, false);
                        }
                    }

                    if (!hasFilter)
                    {
                        if (request.operationType == OperationType.DMOperationTagAdd)
                        {
                            // The selected-items call receives the bulk file's path, not the ids
                            // themselves.
                            stat = tagitf.AddTagsOnSelectedItems(containerGuid, request.userGuid, dmBulkInsert.FileNameWithPath, tags, request.syncWithCI, getCurrentFastServerCloudID(), forceSync);
                            GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Adding selected tags returned [{0}]", stat);
                            GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "FileNameWithPath :[{0}]", dmBulkInsert.FileNameWithPath);
                            GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Logged in User :[{0}]", request.userGuid);
                            GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Number of tags :[{0}]", tags != null ? tags.Count : 0);
                        }
                        else if (request.operationType == OperationType.DMOperationTagRemove)
                        {
                            stat = tagitf.RemoveTagsOnSelectedItems(containerGuid, request.userGuid, dmBulkInsert.FileNameWithPath, tags, request.syncWithCI, getCurrentFastServerCloudID(), forceSync);
                            GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Removing selected tags returned [{0}]", stat);
                            GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "FileNameWithPath :[{0}]", dmBulkInsert.FileNameWithPath);
                            GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Logged in User :[{0}]", request.userGuid);
                            GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Number of tags :[{0}]", tags != null ? tags.Count : 0);
                        }
                        else
                        {
                            resp.errList = new List<Error>();
                            resp.errList.Add(AddError(3501, "This Tag operation does not supported.", source));
                        }
                    }

                    //Clean up if operation is success
                    if (stat)
                    {
                        // The bulk file is disposed only when the operation succeeded.
                        dmBulkInsert.dispose();
                    }
                }

				#region Check Tag Operation Status
                // stat is the single success signal: a false result from dmTagging, an unsupported
                // operation or a failed filter walk all end as error 3500.
                if (stat)
                {
                    GlobalInitializer.getLogger().DebugLvl(source, INFO, "All item(s) tagged successfully");
                }
                else
                {
                    resp.errList = new List<Error>();
                    resp.errList.Add(AddError(3500, "Tag Operation failed.", source));
                    GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "Number of tags :[{0}]", tags != null ? tags.Count : 0);
                }
				#endregion Check Tag Operation Status
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(source, ex);
                resp.errList = new List<Error> { AddError(1003, ex.Message, source) };
            }
            return resp;
        }

        /// <summary>
        /// Sends the operation to SolrTagging instead of a bulk file. Items are sorted into three
        /// id lists; for select-all the lists stay empty and selectAll tells SolrTagging to act on
        /// the whole container.
        /// </summary>
        private GenericResp performSolrTagOperation(SaveTagReq request, string containerGuid)
        {
            string source = nameof(TagsImpl) + ":" + nameof(performSolrTagOperation);
            GenericResp resp = new GenericResp();
            try
            {
                bool stat = false;
                bool hasFilter = false;
                var containerId = request.container.containerId;
                List<string> itemHashLst = new List<string>();
                List<string> tgLst = new List<string>();
                List<string> docIdLst = new List<string>();
                bool selectAll = false;

                // use case-3(CT) use result items to tag a file(done only for select tagging not select all tagging)
                if (!isSelectAll(request))
                {
                    // Use Case-1(CT): SQL Hash is not enabled / Not for all items
                    if (!isFilterExists(request))
                    {
                        // Each item lands in exactly one list by priority: itemHash first, then
                        // turboGuid, then documentId. An item with both a hash and a documentId is
                        // sent only by hash, and an item with none of the three is logged and
                        // dropped.
                        for (int i = 0; i < request.items.resultItem.Count; i++)
                        {
                            GResultItem item = request.items.resultItem[i];
                            if (!string.IsNullOrEmpty(item.itemHash))
                            {
                                itemHashLst.Add(item.itemHash);
                            }
                            else if (!string.IsNullOrEmpty(item.turboGuid))
                            {
                                tgLst.Add(item.turboGuid);
                            }
                            else if (!string.IsNullOrEmpty(item.documentId))
                            {
                                docIdLst.Add(item.documentId);
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl(source, INFO, "Result which doesnt contain turboguid or docuemntid: [{0}]", EncodeWrapper(item));
                            }
                        }
                    }
                    // use case-2(CT): SQL Hash is not enabled/filter is enabled(done only for select tagging not select all tagging)
                    else
                    {
                        // populateItemsForFilter fills the three lists in place using the same
                        // priority rule; no bulk-insert object is needed here.
                        var filterresp = populateItemsForFilter(null, request, tgLst, docIdLst, itemHashLst, true);
                        if (filterresp != null && filterresp.errList != null && filterresp.errList.Count > 0)
                        {
                            GlobalInitializer.getLogger().DebugLvl(source, 1, " Error while populating the solr taggging on item for filter - response : [{0}]", EncodeWrapper(filterresp));
                            hasFilter = true;
                            stat = false;
                        }
                       
                    }
                }
                // use case-6(SqlHash, filter & selectAll) : if it is for all items then I don't need itemhash
                else
                {
                    selectAll = true;
                }

                
                // Operation
                if (!hasFilter)
                {
                    // SolrTagging is built from the container, the requested tags and the
                    // request's searchReq.
                    SolrTagging stg = new(request.container, request.tags, request.searchReq);
                    if (request.operationType == OperationType.DMOperationTagAdd)
                    {
                        stat = stg.TagOperations(tgLst, docIdLst, itemHashLst, EDMTagOperation.DM_TAGGING_ADD_TAGS, request.userGuid, selectAll);
                    }
                    else if (request.operationType == OperationType.DMOperationTagRemove)
                    {
                        stat = stg.TagOperations(tgLst, docIdLst, itemHashLst,EDMTagOperation.DM_TAGGING_REMOVE_TAGS, request.userGuid, selectAll);
                    }
                    else
                    {
                        // As in performTagOperation, stat stays false here, so the 3500 check
                        // below replaces this 3501 list.
                        resp.errList = new List<Error>();
                        resp.errList.Add(AddError(3501, "This Tag operation does not supported.", source));
                    }
                }

                #region Check Tag Operation Status
                if (stat)
                {
                    GlobalInitializer.getLogger().DebugLvl(source, INFO, "Items are successfully tagged in solr - review set");
                }
                else
                {
                    resp.errList = new List<Error>();
                    resp.errList.Add(AddError(3500, "Solr Tag Operation failed.", source));
                }
                #endregion Check Tag Operation Status
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(source, ex);
                resp.errList = new List<Error> { AddError(1003, ex.Message, source) };
            }
            return resp;
        }

        /*
		* This will get list of tagids from the tags requested
		*/
        private ArrayList getListOfTags(List<Tag> tags)
        {
            string source = nameof(TagsImpl) + ":" + nameof(getListOfTags);
            // Copies each tag's id, in order, into an untyped ArrayList for the dmTagging calls;
            // duplicate ids are kept.
            ArrayList al = new ArrayList();
            for (int i = 0; i < tags.Count; i++)
            {
                al.Add(tags[i].id);
            }
            GlobalInitializer.getLogger().DebugLvl(source, EVERBOSE, "The number of Tags Selected:[{0}]", al.Count);
            return al;
        }

        /*
		* This method determines if its 'Select All' (Select all can be with or without filter operation)
		* Version
		* 0.0 Initial Version
        */
        private bool isSelectAll(SaveTagReq request)
        {
            // A null request is never select-all. For example, an empty item list with
            // enableFilter false counts as select-all.
            if (request != null)
            {
                if (!isResultItemsExists(request) && !isFilterExists(request))//with out filter, without results
                {
                    return true;
                }
            }
            return false;
        }

        private bool isFilterExists(SaveTagReq request)
        {
            AdvancedFilter filter = request != null ? request.filter : null;
            // A filter counts only when enableFilter is set and the filter narrows something: at
            // least one where clause, or group-by paging that turns off emails or files. With no
            // where clauses and both fetch flags true, the result is false.
            if (request != null && request.enableFilter && filter != null)
            {
                if ((filter.whereClauses != null && filter.whereClauses.Count() > 0) ||
                    ((filter.groupByPagingData != null) && (!filter.groupByPagingData.fetchEmails || !filter.groupByPagingData.fetchFiles)))
                {
                    return true;
                }
            }
            return false;
        }

        private bool isResultItemsExists(SaveTagReq request)
        {
            // An empty resultItem list counts the same as no items.
            if (request != null && request.items != null && request.items.resultItem != null && request.items.resultItem.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the container's items page by page under the request's filter. Each item either
        /// has its documentId written to bulkInsertObj or, when isSolrTag is set, is sorted into
        /// the three caller-owned lists. The returned response carries only errors.
        /// </summary>
        private GenericResp populateItemsForFilter(dmBulkInsert bulkInsertObj, SaveTagReq request, List<string> tgLst, List<string> docIdLst, List<string> itemHashLst, bool isSolrTag)
        {
            string source = nameof(TagsImpl) + ":" + nameof(populateItemsForFilter);
            GenericResp resp = new();
            try
            {
                // The page size is the add-to-container limit, and pages are ordered by result
                // item id so that successive startIndex values step through a stable order.
                var limit = WebUtilities.getAddItemToContainerLimit();
                int startIndex = 0;
                long totalHits = 0;
                GetContainerItemReq getReq = new();
                getReq.containerOpReq = new() { userGuid = request.userGuid, container = request.container };
                PagingData pageData = getReq.pagingData = new();
                // Both item kinds are fetched unless the filter's group-by paging says otherwise.
                pageData.fetchEmails = true;
                pageData.fetchFiles = true;
                pageData.pageSize = limit;
                pageData.orderByClause = string.Format(" DMContainerItem.{0} ", DMContainerItem.RESULTITEMID);
                ReviewSet rset = new();
                var filter = request.filter;
                if (filter != null)
                {
                    // Grouping results are ignored so each page carries plain result items; the
                    // group-by column and where clauses are copied from the request filter.
                    getReq.filter = new()
                    {
                        groupByColumn = filter.groupByColumn,
                        ignoreGroupingResults = true,
                        ignoreResultItems = false,
                        whereClauses = filter.whereClauses
                    };
                    //if fetch filter property is not set then set both(emails and files) by default
                    if (filter.groupByPagingData != null)
                    {
                        pageData.fetchEmails = filter.groupByPagingData.fetchEmails;
                        pageData.fetchFiles = filter.groupByPagingData.fetchFiles;
                    }
                }
                do
                {
                    pageData.startIndex = startIndex;
                    GetContainerItemResp itemResp = rset.GetItems(getReq);
                    // An error from the review set stops the walk; items from earlier pages stay
                    // in the file or lists.
                    if (itemResp != null && itemResp.errList != null && itemResp.errList.Count > 0)
                    {
                        resp.errList = itemResp.errList;
                        GlobalInitializer.getLogger().DebugLvl(source, 1, "Failed to get items from {2} result set is failed.while processing item between {0} to {1}.", pageData.startIndex, pageData.startIndex + limit, request.container != null ? request.container.containerName : string.Empty);
                        return resp;
                    }
                    // An empty page also ends the walk, without error.
                    if (itemResp == null || itemResp.resultItems == null || itemResp.resultItems.resultItem.Count == 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(source, INFO, "No more Items found to be added to file from review set with filter enabled");
                        return resp;
                    }
                    GResultItems resultItems = itemResp.resultItems;
                    // totalHits is refreshed from every page.
                    totalHits = itemResp.totalHits;
                    for (int j = 0; j < resultItems.resultItem.Count; j++)
                    {
                        GResultItem item = resultItems.resultItem[j];
                        if (isSolrTag)
                        {
                            if (!string.IsNullOrEmpty(item.itemHash))
                            {
                                itemHashLst.Add(item.itemHash);
                            }
                            else if (!string.IsNullOrEmpty(item.turboGuid))
                            {
                                tgLst.Add(item.turboGuid);
                            }
                            else if (!string.IsNullOrEmpty(item.documentId))
                            {
                                docIdLst.Add(item.documentId);
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl(source, INFO, "Result which doesnt contain turboguid or docuemntid: [{0}]", EncodeWrapper(item));
                            }
                        }
                        else
                        {
                            bulkInsertObj.setValuesOnFile(item.documentId);
                        }
                    }
                    // Paging continues while startIndex - 1 is below totalHits. With a limit of
                    // 100 and 250 hits, pages start at 0, 100 and 200, and then 299 < 250 fails.
                    // With exactly 200 hits, a third request at 200 is made and ends at the
                    // empty-page check.
                    startIndex = startIndex + limit;
                } while ((startIndex - 1) < totalHits);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(source, ex);
                // The 1003 error is appended to any existing list rather than replacing it.
                if (resp.errList == null)
                    resp.errList = new List<Error>();
                resp.errList.Add(AddError(1003, ex.Message, source));
            }
            return resp;
        }

        #endregion Private Methods

        #region Private Variable
        /// <summary>
        /// Set once per instance when it is constructed, from the logger's level at that moment;
        /// level 5 and above turns on the serialized request and response traces.
        /// </summary>
        private bool VERBOSE = GlobalInitializer.getLogger().GetLogLevel() >= 5;
        #endregion
    }
}
