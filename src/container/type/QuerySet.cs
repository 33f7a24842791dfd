/*
 * Stores, lists and deletes saved search queries that belong to a query set, with each query kept
 * as a DM2WebDB dmQuery record. GetItems reads one page of a user's queries in a set and turns
 * each row into a SearchQuery. Both delete paths call GetItems when the caller names a container
 * instead of listing queries, then pass the result to DeleteQueries, which removes each record by
 * ID. The delete and list methods report problems in errList instead of throwing, while addQuery
 * and UpdateSearchQuery return null on failure. No state is kept between calls, and the database
 * objects are created inside each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using com.pelvevel.biz.container.core;
using System.Xml.Serialization;
using DM2ContentIndexingDataContract;
using static DM2WebDB.dmInterface;

using com.pelvevel.biz.list;
using com.pelvevel.biz.search;
using ContentIndexing;
using com.pelvevel.biz.common;
using com.pelvevel.biz.comservice;
using com.pelvevel.biz.legacy;
using System.Data.Common;
using DM2WebDB;

namespace com.pelvevel.biz.container.type
{
    public class QuerySet : core.Container
    {
        /// <summary>
        /// Add the query to the database
        /// </summary>
        /// <param name="addItemReq"></param>
        /// <returns></returns>
        public override  GenericResp AddITems(ContainerItemOpearationReq addItemReq)
        {
            // Only the first query in the list is added and any later entries are ignored. An
            // empty list raises ArgumentOutOfRangeException, which this method does not catch.
            return addQuery(addItemReq.searchQueries.searchQueryList[0]);
        }

        /// <summary>
        /// Deletes either the queries listed in the request or every query in the named query set.
        /// The second case first loads the set's queries through GetItems. Bad input adds error
        /// 4505 or 4502 to errList and logs at debug level 1 instead of throwing.
        /// </summary>
        public override GenericResp DeleteItems(ContainerItemOpearationReq deleteItemReq)
        {
            String msgName = "QuerySet:DeleteItems";

            GenericResp deleteResp = new GenericResp();
            try
            {
                // errList is created first so every branch below can call Add without a null
                // check. When DeleteQueries replaces deleteResp, the returned object has no
                // messageName, and its errList is null if every delete succeeded.
                deleteResp.errList = new List<DM2ContentIndexingDataContract.Error>();
                deleteResp.messageName = msgName;
                if (deleteItemReq != null)
                {
                    // userInfo is read without a null check. A null userInfo throws, and the catch
                    // below turns that into a 4502 error.
                    if (!string.IsNullOrEmpty(deleteItemReq.userInfo.userGuid))
                    {
                        // If one or more query requested for the delete
                        if (deleteItemReq.searchQueries != null && deleteItemReq.searchQueries.searchQueryList != null &&
                               deleteItemReq.searchQueries.searchQueryList.Count > 0)
                        {
                            // The explicit list wins over operationOn, so a request that carries
                            // both deletes only the listed queries.
                            deleteResp = DeleteQueries(deleteItemReq.searchQueries);
                        }// If all queries are requested for delete
                        else if (deleteItemReq.operationOn == ContainerItemOpOn.OPERATION_ON_ALL_ITEMS_IN_CONTAINER && deleteItemReq.container.containerType == DM2EntityType.QUERYSET && deleteItemReq.container.containerGuid != null)
                        {
                            // Build the request object
                            GetContainerItemReq request = new GetContainerItemReq();
                            // Only a QUERYSET container with a GUID reaches this point. pagingData
                            // is left unset, so GetItems passes -1 as both start index and page
                            // size.
                            request.containerOpReq = new ContainerOperationReq();
                            request.containerOpReq.userGuid = deleteItemReq.userInfo.userGuid;
                            request.containerOpReq.container = deleteItemReq.container;
                            request.containerOpReq.entityType = DM2EntityType.QUERYSET;
                            GetContainerItemResp response = null;
                            // GetItems catches its own exceptions and puts them in
                            // response.errList. Those errors are not copied here, so a failed
                            // lookup shows up only as the "No queries exist" 4505 error.
                            response = GetItems(request);
                            if(response.searchQueries != null)
                            {
                                deleteResp = DeleteQueries(response.searchQueries);
                            } else {
                                deleteResp.errList.Add(utils.AddError(4505, "No queries exist in the Query set. Unable to process the request", msgName));
                                GlobalInitializer.getLogger().DebugLvl(msgName, 1, "No queries exist in the Query set. Unable to process the request");
                            }
                            
                        } else { //No Query selected for deletion
                            deleteResp.errList.Add(utils.AddError(4505, "No queries selected. Unable to process the request", msgName));
                            GlobalInitializer.getLogger().DebugLvl(msgName, 1, "No queries selected. Unable to process the request");
                        }
                    }
                    else
                    {
                        deleteResp.errList.Add(utils.AddError(4502, "Unable to process this request as the user id is null or empty", msgName));
                        GlobalInitializer.getLogger().DebugLvl(msgName, 1, "Unable to process this request as the user id is null or empty");
                    }
                }
                else
                {
                    deleteResp.errList.Add(utils.AddError(4502, "Unable to process this request as the request object is nul", msgName));
                    GlobalInitializer.getLogger().DebugLvl(msgName, 1, "Unable to process this request as the request object is null");
                }
            }
            catch (Exception e)
            {
                // The exception is logged in full and added as a 4502 error with its message. The
                // null check keeps this handler from failing when errList has not been set.
                GlobalInitializer.getLogger().logException(msgName, e);
                if (deleteResp.errList == null)
                {
                    deleteResp.errList = new List<DM2ContentIndexingDataContract.Error>();
                }
                deleteResp.errList.Add(utils.AddError(4502, "Unable to process this request due to the following error :" + e.Message, msgName));
            }
            return deleteResp;
        }

        /// <summary>
        /// Deletes each query by its ID and keeps going after a failure, so one bad entry does not
        /// stop the rest. errList stays null unless some query fails or has no ID, so callers
        /// should treat a null errList as success. A null input returns an empty response.
        /// </summary>
        private GenericResp DeleteQueries(SearchQueries searchQueries)
        {
            String msgName = "QuerySet:DeleteQueries";

            GenericResp deleteResp = new GenericResp();

            if (searchQueries != null && searchQueries.searchQueryList != null)
            {
                foreach (SearchQuery query in searchQueries.searchQueryList)
                {

                    if (!string.IsNullOrEmpty(query.queryId))
                    {
                        // A new record is created for each query, and only its ID column is set
                        // before Delete is called.
                        DM2WebDB.dmInterface.IdmQuery dmQuery = DM2WebDB.dmQuery.instance();
                        ((dbBase)dmQuery)[DM2WebDB.dmQuery.Columns.ID.ToString()] = query.queryId;
                        // A false result from Delete is reported with the query's name, not its
                        // ID.
                        if (!dmQuery.Delete())
                        {
                            if(deleteResp.errList == null)
                            {
                                deleteResp.errList = new List<DM2ContentIndexingDataContract.Error>();
                            }
                            deleteResp.errList.Add(utils.AddError(4502, "Unable to delete the Query:" + query.queryName, msgName));
                            GlobalInitializer.getLogger().DebugLvl(msgName, 1, "Unable to delete the Query:[{0}]", query.queryName);
                        }
                    }
                    else
                    {
                        // A query with no ID is reported and skipped, and it is never sent to the
                        // database.
                        if (deleteResp.errList == null)
                        {
                            deleteResp.errList = new List<DM2ContentIndexingDataContract.Error>();
                        }
                        deleteResp.errList.Add(utils.AddError(4502, "No query id found the Query:" + query.queryName, msgName));
                        GlobalInitializer.getLogger().DebugLvl(msgName, 1, "No Query id found for the query:[{0}]", query.queryName);
                    }
                }
            }
            return deleteResp;
        }

        /// <summary>
        /// Returns one page of the user's queries in the given query set and maps each row to a
        /// SearchQuery. totalHits comes from the totalRows value that Select sets by reference, so
        /// when paging it can be larger than the number of queries returned.
        /// </summary>
        public override GetContainerItemResp GetItems(GetContainerItemReq containerReq)
        {
            String msgName = "QuerySet:GetItems";
            GetContainerItemResp getQuerySetResp = new GetContainerItemResp();
            SearchQuery queryResp = null;
            // The dmQuery instance is created outside the try block, so a failure here reaches the
            // caller instead of becoming an errList entry.
            DM2WebDB.dmInterface.IdmQuery dmQuery = DM2WebDB.dmQuery.instance();
            List<SearchQuery> queryQuerySet = new List<SearchQuery>();
            try
            {
                int startIndx = -1;
                int pageSize = -1;
                // Without pagingData, both values stay -1 and are passed to Select as they are.
                if (containerReq.pagingData != null)
                {
                    startIndx = containerReq.pagingData.startIndex;
                    pageSize = containerReq.pagingData.pageSize;
                }
                
                int totalRows = 0;
                DataTable queryTable = null;

                // containerOpReq and its container are read directly. If either is missing, the
                // exception is caught below and reported as error 4502.
                queryTable = dmQuery.Select(containerReq.containerOpReq.userGuid,
                        DM2WebDB.dmQuery.DMQueryAttributes.QUERY_TYPE_QUERYSET,
                        containerReq.containerOpReq.container.containerGuid,
                        startIndx,
                        pageSize,
                        null,
                        ref totalRows,
                        null);

                getQuerySetResp.totalHits = totalRows;
                // fromResultOffset repeats the requested start index, so it is -1 when the request
                // had no paging data.
                getQuerySetResp.fromResultOffset = startIndx;
                if (queryTable != null && queryTable.Rows.Count > 0)
                {
                    foreach (DataRow row in queryTable.Rows)
                    {
                        queryResp = new SearchQuery();
                        // Name and search text turn DBNull into an empty string explicitly.
                        // queryXml and ID use Convert.ToString, which also gives an empty string
                        // for DBNull.
                        if (row[DM2WebDB.dmQuery.Columns.QUERY_NAME.ToString()] != DBNull.Value)
                        {
                            queryResp.queryName = Convert.ToString(row[DM2WebDB.dmQuery.Columns.QUERY_NAME.ToString()]);
                        }
                        else {
                            queryResp.queryName = "";
                        }

                        if (row[DM2WebDB.dmQuery.Columns.SEARCH_TEXT.ToString()] != DBNull.Value)
                        {
                            queryResp.searchTerms = Convert.ToString(row[DM2WebDB.dmQuery.Columns.SEARCH_TEXT.ToString()]);
                        }
                        else {
                            queryResp.searchTerms = "";
                        }

                        queryResp.queryXml = Convert.ToString(row[DM2WebDB.dmQuery.Columns.QUERY_XML.ToString()]);

                        queryResp.queryId = Convert.ToString(row[DM2WebDB.dmQuery.Columns.ID.ToString()]);

                        queryQuerySet.Add(queryResp);
                    }
                }
                // searchQueries stays null when no rows come back. Both delete methods test for
                // null to detect a set with nothing to delete.
                if (queryQuerySet.Count > 0) {
                    getQuerySetResp.searchQueries = new SearchQueries();
                    getQuerySetResp.searchQueries.searchQueryList = queryQuerySet;
                }

            }
            catch (Exception e)
            {
                // The error is logged at debug level with its message only. The message is also
                // returned as error 4502.
                GlobalInitializer.getLogger().DebugLvl(msgName, 1, "Unable to process this request due to the following error :" + e.Message);
                getQuerySetResp.errList = new List<DM2ContentIndexingDataContract.Error>();
                getQuerySetResp.errList.Add(utils.AddError(4502, "Unable to process this request due to the following error :" + e.Message, msgName));
            }

            return getQuerySetResp;
        }

        public override GenericResp UpdateItem(ContainerItemOpearationReq updateItemReq)
        {
            // Returns null, so the caller gets no response object or error list.
            return null;
        }

        /// <summary>
        /// Deletes all queries in each listed container. Each container's queries are loaded
        /// through GetItems, using the entity type from the request. msgName uses the same label as
        /// DeleteItems, so errors from the two methods carry the same name.
        /// </summary>
        public override GenericResp DeleteContainerItems(ContainerDeleteRequest deletionReq)
        {
            String msgName = "QuerySet:DeleteItems";

            GenericResp deleteResp = new GenericResp();
            try
            {
                deleteResp.errList = new List<DM2ContentIndexingDataContract.Error>();
                deleteResp.messageName = msgName;
                if (deletionReq != null)
                {
                    if (!string.IsNullOrEmpty(deletionReq.userInfo.userGuid))
                    {
                        // If one or more query requested for the delete
                        if (deletionReq.containers != null)
                        {
                            // Build the request object
                            GetContainerItemReq request = new GetContainerItemReq();
                            // One request object is reused for every container. Its container,
                            // entity type and user are overwritten before each GetItems call, and
                            // no pagingData is set.
                            ContainerOperationReq param = request.containerOpReq = new ContainerOperationReq();
                            GetContainerItemResp response = null;
                            foreach (DM2ContentIndexingDataContract.Container cont in deletionReq.containers)
                            {
                                param.container = cont;
                                param.entityType = deletionReq.entityType;
                                param.userGuid = deletionReq.userInfo.userGuid;
                                response = GetItems(request);
                                if (response.searchQueries != null)
                                {
                                    // For each container that has queries, deleteResp is replaced
                                    // by the response from that container's DeleteQueries call.
                                    deleteResp = DeleteQueries(response.searchQueries);
                                }
                                else if (response.errList != null)
                                {
                                    // GetItems lookup errors are appended here. The null check is
                                    // needed because a response from DeleteQueries can have a null
                                    // errList.
                                    if (deleteResp.errList == null) deleteResp.errList = new List<DM2ContentIndexingDataContract.Error>();
                                    deleteResp.errList.AddRange(response.errList);
                                }
                            }

                        }
                        else
                        { //No Query selected for deletion
                            // An empty containers list does not reach this branch. It passes the
                            // null check, the loop does not run, and the method returns an empty
                            // errList.
                            deleteResp.errList.Add(utils.AddError(4505, "No container selected. Unable to process the request", msgName));
                            GlobalInitializer.getLogger().DebugLvl(msgName, 1, "No queries selected. Unable to process the request");
                        }
                    }
                    else
                    {
                        deleteResp.errList.Add(utils.AddError(4502, "Unable to process this request as the user id is null or empty", msgName));
                        GlobalInitializer.getLogger().DebugLvl(msgName, 1, "Unable to process this request as the user id is null or empty");
                    }
                }
                else
                {
                    deleteResp.errList.Add(utils.AddError(4502, "Unable to process this request as the request object is nul", msgName));
                    GlobalInitializer.getLogger().DebugLvl(msgName, 1, "Unable to process this request as the request object is null");
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(msgName, e);
                if (deleteResp.errList == null)
                {
                    deleteResp.errList = new List<DM2ContentIndexingDataContract.Error>();
                }
                deleteResp.errList.Add(utils.AddError(4502, "Unable to process this request due to the following error :" + e.Message, msgName));
            }
            return deleteResp;
        }
        /// <summary>
        /// Writes one new query record from the SearchQuery fields and returns its ID as the token.
        /// It returns null both when Insert reports false and when an exception occurs, so the
        /// caller gets no error detail. The exception message goes only to the debug log.
        /// </summary>
        private GenericResp addQuery(SearchQuery inputQuery)
        {
            GenericResp addQueryResp = new GenericResp();
            String msgName = "QuerySet:addQuery";

            try
            {
                DM2WebDB.dmInterface.IdmQuery newQuery = DM2WebDB.dmQuery.instance();
                dbBase dq = (dbBase)newQuery;
                dq[dmQuery.Columns.USER_GUID.ToString()] = inputQuery.userGuid;
                dq[dmQuery.Columns.SESSION_ID.ToString()] = inputQuery.sessionID;
                dq[dmQuery.Columns.QUERY_NAME.ToString()] = inputQuery.queryName;
                dq[dmQuery.Columns.SEARCH_TEXT.ToString()] = inputQuery.searchTerms;
                dq[dmQuery.Columns.QUERY_XML.ToString()] = inputQuery.queryXml;
                dq[dmQuery.Columns.COMMSERV_GUID.ToString()] = inputQuery.commServContainerGuid;
                dq[dmQuery.Columns.ATTR.ToString()] = inputQuery.attr;
                // The search scope is always stored empty, whatever the input holds.
                dq[dmQuery.Columns.SEARCH_SCOPE.ToString()] = string.Empty;
                dq[dmQuery.Columns.SESSION_ID.ToString()] = inputQuery.sessionID;
                dq[dmQuery.Columns.TOTAL_HITS.ToString()] = inputQuery.totalHits;

                // The ID is read from the record before Insert runs and written back to
                // inputQuery. The caller's object therefore holds that ID even if the insert then
                // fails.
                inputQuery.queryId = Convert.ToString(dq[dmQuery.Columns.ID.ToString()]);
                if (newQuery.Insert() == false)
                {
                    return null;
                }

            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().DebugLvl(msgName, 1, "Unable to process this request due to the following error :" + e.Message);
                return null;
            }
            // A success response carries only the new query's ID in token and has no errList.
            addQueryResp.token = inputQuery.queryId;
            return addQueryResp;

        }
        /// <summary>
        /// Uses the DM2ContentIndexingMsg contract types, unlike the rest of this class, and does
        /// not override a Container member. It passes user, session, search terms, query XML and
        /// query ID to dmQuery.UpdateSearchQuery on a newly constructed record. It returns null if
        /// that call returns false or throws; otherwise token holds the query ID.
        /// </summary>
        public DM2ContentIndexingMsg.GenericResp UpdateSearchQuery(DM2ContentIndexingMsg.SearchQuery req)
        {
            DM2ContentIndexingMsg.GenericResp response = new DM2ContentIndexingMsg.GenericResp();

            String msgName = "QuerySet:UpdateSearchQuery";

            try
            {
                DM2WebDB.dmQuery newQuery = new DM2WebDB.dmQuery();

                bool status = newQuery.UpdateSearchQuery(req.userGuid, req.sessionID, req.searchTerms, req.queryXml, req.queryId);

                if (status == false)
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().DebugLvl(msgName, 1, "Unable to process this request due to the following error :" + e.Message);
                return null;
            }
            response.token = req.queryId;
            return response;
        }       
    }
}
