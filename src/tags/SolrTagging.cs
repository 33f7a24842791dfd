/*
 * Applies tag and untag operations to review-set items through a search criteria object, and reads
 * back which of a requested set of tags each item carries. Both constructors build the criteria
 * from the container with GetCriteria. Only the three-argument constructor stores the tags,
 * container id and search request, which TagOperations hands to pushTags before committing.
 * getSolrTagsMetaData runs a search filtered on the requested items' turbo GUIDs. populateResponse
 * then matches each hit's TAGGUID values against a semicolon-separated tag id list and writes the
 * matches, comma-joined, into each returned item's metadata.
 */
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.search;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingModels;
using DM2ContentIndexingMsg;
using DM2WebDB;
using System.Linq;
using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.tags
{
    public class SolrTagging : ReviewSetIndexStore
    {
        /// <summary>
        /// Shared by every call on this instance; TagOperations relies on it being set by a
        /// constructor.
        /// </summary>
        SolrReviewsetSearchCriteria criteria;
        /// <summary>
        /// Only the three-argument constructor sets tags, containerId and searchReq; after the
        /// one-argument constructor they stay null, 0 and null, and TagOperations passes those
        /// values to pushTags as they are.
        /// </summary>
        List<DM2ContentIndexingDataContract.Tag> tags;
        int containerId;
        DM2ContentIndexingDataContract.CVSearchReq searchReq;

        public SolrTagging(DM2ContentIndexingDataContract.Container container)
        {
            criteria = GetCriteria(container);
        }

        public SolrTagging(DM2ContentIndexingDataContract.Container container, List<DM2ContentIndexingDataContract.Tag> tags, DM2ContentIndexingDataContract.CVSearchReq searchReq)
        {
            this.tags = tags;
            criteria = GetCriteria(container);
            this.containerId = container.containerId;
            this.searchReq = searchReq;
        }

        /// <summary>
        /// operation is mapped to TagDocument only for edmTagAddDocument; any other value becomes
        /// UnTagDocument. docIdLst must not be null, because its Count is read for the log line.
        /// </summary>
        public bool TagOperations(List<string> turboIdLst, List<string> docIdLst, List<string> itemHashLst, EDMTagOperation operation, string userGuid, bool isBulk)
        {
            GlobalInitializer.getLogger().DebugLvl("ReviewSetIndexStore::TagOperations", 5, "Received Parameters: operation [{0}] docIdLstCount [{1}]", (operation == EDMTagOperation.edmTagAddDocument ? "Add" : "Remove"), (docIdLst.Count));
            bool result = criteria.pushTags(tags, turboIdLst, docIdLst, itemHashLst, userGuid, containerId, operation == EDMTagOperation.edmTagAddDocument ? OperationType.TagDocument : OperationType.UnTagDocument, searchReq, isBulk);
            // Commit runs after pushTags whatever pushTags returned, so the result only reports
            // success and does not decide whether changes are committed.
            criteria.Commit();
            return result;
        }

        public void getSolrTagsMetaData(DM2ContentIndexingDataContract.GetResultItemsMetaDataReq request, DM2ContentIndexingDataContract.GResultItems returnValue)
        {

            // The page starts at offset 0 and is sized to the number of requested items, so every
            // matching item fits in the single page this method reads.
            DM2ContentIndexingMsg.CVSearchReq req = ReviewSetSearchImpl.GetEmptySearchReq(request.currentContainer.containerId);
            req.searchProcessingInfo = new DM2ContentIndexingMsg.SearchProcessingInfo();
            req.searchProcessingInfo.resultOffset = 0;
            req.searchProcessingInfo.pageSize = (uint)request.input.resultItem.Count;
            req.userInformation = new DM2ContentIndexingMsg.UserInfo();
            req.userInformation.userGuid = request.userGuid;
            // One filter value is added per requested item, duplicates included; the filter is on
            // CV_TURBO_GUID, so the search returns only the requested items.
            DM2ContentIndexingMsg.FieldValue createdFilterValue = new DM2ContentIndexingMsg.FieldValue() { field = "CV_TURBO_GUID" };
            createdFilterValue.fieldValues = new DM2ContentIndexingMsg.Value();
            createdFilterValue.fieldValues.values = new List<string>();

            foreach (DM2ContentIndexingDataContract.GResultItem item in request.input.resultItem)
            {
                createdFilterValue.fieldValues.values.Add(item.turboGuid);
            }

            DM2ContentIndexingMsg.CVSearchGroup filtergroup = new DM2ContentIndexingMsg.CVSearchGroup() { interGroupOP = DM2ContentIndexingMsg.IRBooleanOperator.IRBooleanOperatorAND, filter = new DM2ContentIndexingMsg.CVSearchFilter() };
            filtergroup.filter = new DM2ContentIndexingMsg.CVSearchFilter();
            filtergroup.filter.filters = new List<DM2ContentIndexingMsg.FieldValue>();
            filtergroup.filter.filters.Add(createdFilterValue);
            // The request from GetEmptySearchReq may carry no advanced group; one is created
            // before customFilter is set.
            if (req.advSearchGrp == null)
            {
                req.advSearchGrp = new DM2ContentIndexingMsg.CvAdvancedSearchGroup();
            }
            // customFilter is replaced rather than appended to, so the turbo GUID group is the
            // only custom filter in the search.
            req.advSearchGrp.customFilter = new List<DM2ContentIndexingMsg.CVSearchGroup>();
            req.advSearchGrp.customFilter.Add(filtergroup);
            DM2ContentIndexingMsg.CVSearchResp resp = new ReviewSetSearchImpl().Search(req);


            populateResponse(request, resp, returnValue);
        }

        /// <summary>
        /// tagResult maps a turbo GUID to the requested tags found on that item; items missing from
        /// it end up with a null DBtagIdList.
        /// </summary>
        void populateResponse(DM2ContentIndexingDataContract.GetResultItemsMetaDataReq request, DM2ContentIndexingMsg.CVSearchResp resp, DM2ContentIndexingDataContract.GResultItems returnValue)
        {
            Dictionary<string, List<string>> tagResult = new Dictionary<string, List<string>>();

            List<string> tagIdList = null;
            // With a null or empty tagIdList nothing is matched, and every returned item gets a
            // null DBtagIdList.
            if (!String.IsNullOrEmpty(request.sharedEntities.tagIdList))
            {
                tagIdList = request.sharedEntities.tagIdList.Split(';').ToList();
                foreach (DM2ContentIndexingMsg.GResultItem item in resp.searchResult.resultItem)
                {
                    if (item.customProperties != null)
                    {
                        foreach (DM2ContentIndexingMsg.NameValueMap nvp in item.customProperties.nameValues)
                        {
                            if (nvp.name.Equals("TAGGUID"))//Actual tagguids from solr.
                            {
                                List<string> commonTagguids = new List<string>();
                                // Example: tagIdList "a;b;c" and TAGGUID values [b, d] give
                                // commonTagguids [b], which becomes "b" below. With no overlap the
                                // list is empty, and the item gets an empty string rather than
                                // null.
                                foreach (string tagguid in nvp.values)
                                {
                                    if (tagIdList.Contains(tagguid))
                                    {
                                        commonTagguids.Add(tagguid);
                                    }
                                }
                                // Plain assignment, so if a turbo GUID appears more than once, the
                                // last TAGGUID entry read for it wins.
                                tagResult[item.turboGuid] = commonTagguids;
                            }
                        }
                    }
                }
            }
            // Items are matched to search hits by turbo GUID alone; an item the search did not
            // return gets null.
            foreach (DM2ContentIndexingDataContract.GResultItem item in returnValue.resultItem)
            {
                item.metaData.DBtagIdList = tagResult.ContainsKey(item.turboGuid) ? String.Join(",", tagResult[item.turboGuid]) : null;
            }
        }
    }
}
