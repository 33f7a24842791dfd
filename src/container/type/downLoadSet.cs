/*
 * Presents a user's downloads as a container. It wraps one IdmDownLoad record store, passes simple
 * inserts, updates and lookups through to it, and implements the container listing and deletion
 * operations. Listing pages rows from the store into GDownLoadItems, then asks the job service
 * about items still at status 0 to 2 and writes any changed status back on background threads.
 * Deletion collects download or download-set ids, reads their stored file paths, deletes the
 * files, and sends the rows to DeleteBulk as XML in batches of ten. File-deletion failures land in
 * the shared errorList, which DeleteItems copies into its response.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using com.pelvevel.biz.common;
using com.pelvevel.biz.container.core;
using com.pelvevel.biz.jobStatus;
using com.pelvevel.biz.legacy;
using pelvevel.utils;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using static DM2WebDB.dmInterface;
using DM2WebLib.Utils;
using DM2WebLib;


namespace com.pelvevel.biz.container.type
{
    /// <summary>
    /// Container whose items are download records; most data calls go through the dwnld store
    /// picked by the constructor used.
    /// </summary>
    public class DownLoadSet : core.Container
    {

        /// <summary>
        /// Store that every instance method works through; set once by a constructor, so its user
        /// and download scope is fixed for the object's lifetime.
        /// </summary>
        protected IdmDownLoad dwnld;
        /// <summary>
        /// Errors recorded by deleteAndUpdateDataBase during deletion; DeleteItems reads it after
        /// DeleteDownloadFiles returns false. It is an instance field, so entries stay for later
        /// calls on the same object.
        /// </summary>
        List<Error> errorList = new List<Error>();
        /// <summary>
        /// One row to remove: the download id plus the two file paths read from the store.
        /// deleteAndUpdateDataBase blanks a path once its file is gone or was never there, and
        /// CreateXml serialises the result.
        /// </summary>
        class DeleteDMDownload {
            public string downloadId;
            public string destinationPath;
            public string cabFilePath;
            public DeleteDMDownload() {
                
            }
        }
        /// <summary>
        /// Store bound to the given user.
        /// </summary>
        public DownLoadSet(string userGuid)
        {
            this.dwnld = dmDownload.instance(userGuid);
        }
        /// <summary>
        /// Store from the parameterless factory call, as used for work that is not tied to a user.
        /// </summary>
        public DownLoadSet()
        {
            this.dwnld = dmDownload.instance();
        }
        /// <summary>
        /// Store bound to both a user and one existing download id, so getDownLoadID and row-level
        /// calls act on that download.
        /// </summary>
        public DownLoadSet(string userGuid, string downloadId)
        {
            this.dwnld = dmDownload.instance(userGuid, downloadId);
        }

        /// <summary>
        /// Writes the set id and file type into the store's current row through the dbBase column
        /// indexer, then inserts it. Both columns must be set before Insert, because the row is
        /// built from them. Returns false and logs when the insert fails.
        /// </summary>
        public bool Insert(string downLoadSetId, int fileType)
        {
            string logSectionName = "DownLoadSet:Insert";
            ((dbBase)this.dwnld)[dmDownload.Columns.DownLoadSetID.ToString()] = downLoadSetId;
            ((dbBase)this.dwnld)[dmDownload.Columns.FileType.ToString()] = fileType;
            if (!this.dwnld.Insert())
            {
                GlobalInitializer.getLogger().DebugLvl(logSectionName, 1, "ERROR===== Download insert fails. ");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes the download id and the result-set text to the store and returns its result
        /// unchanged.
        /// </summary>
        public bool AddDownloadResultBulk(string downloadID, string resultSets)
        {
            if (dwnld.AddDownloadResultBulk(downloadID, resultSets))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes the new description through to the store; true only when the store reports
        /// success.
        /// </summary>
        public bool UpdateDownloadDescription(string downloadID, string description)
        {
            if (dwnld.UpdateDownloadDescription(downloadID, description))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Links the download to a restore job id in the store; the result is the store's.
        /// </summary>
        public bool UpdateRestoreJobID(string downloadID, int restoreJobID)
        {
            if (dwnld.UpdateRestoreJobID(downloadID, restoreJobID))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Single pass-through that updates job id, path, size, description and attribute in one
        /// store call.
        /// </summary>
        public bool Update(string downloadID, int restoreJobID, string destinationPath, long fileSizeKB, string descrption, EDMDownload attr)
        {
            return dwnld.Update(downloadID, restoreJobID, destinationPath, fileSizeKB, descrption, attr);
        }

        /// <summary>
        /// Access check for a container that always uses the fixed value 9503 together with the
        /// caller's user, container id and access type.
        /// </summary>
        public bool CheckForDownLoadAccess(String userGuid, int containerId, dmContainer.Container_Access accessType)
        {
            return checkContainerAcces(userGuid, containerId, 9503, accessType);
        }
        /// <summary>
        /// Reads the DownLoadID column of the store's current row, so it is useful after Insert or
        /// with the two-argument constructor.
        /// </summary>
        public String getDownLoadID()
        {
            String result;
            result = ((dbBase)this.dwnld)[dmDownload.Columns.DownLoadID.ToString()].ToString();
            return result;
        }

        /// <summary>
        /// Changes the container of one or more downloads; UpdateItemsByContainerId passes ids
        /// joined by ";" and an empty guid. Exceptions from the store are logged and reported as
        /// false.
        /// </summary>
        public bool UpdateContainerId(string downloadIds, string containerGuid)
        {
            string logSectionName = "DownLoadSet:UpdateContainerId";
            bool status = false;
            try
            {
                status = this.dwnld.UpdateContainerId(downloadIds, containerGuid);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(logSectionName, ex);
                status = false;
            }
            return status;
        }

        /// <summary>
        /// True when the store finds the description already in use for this user and set.
        /// </summary>
        public bool IsDescriptionUsed(string userGUID, string description, string downLoadSetID)
        {
            if (dwnld.IsDescriptionUsed(userGUID, description, downLoadSetID)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the store's table as is; it may be null or empty.
        /// </summary>
        public DataTable Select(string downloadId, string description, string downLoadSetID)
        {
            return dwnld.Select(downloadId, description, downLoadSetID);
        }
        #region Container Operations.
        /// <summary>
        /// Adding items is not done through this container; the result is null.
        /// </summary>
        public override GenericResp AddITems(ContainerItemOpearationReq addItemReq)
        {
            return null;
        }

        /// <summary>
        /// Deletes either one whole download set or a list of downloads. Success leaves errList
        /// empty. A failure adds the entries gathered in errorList, or, when there are none, one
        /// 4510 error. A null request yields only the 4510 error.
        /// </summary>
        public override GenericResp DeleteItems(ContainerItemOpearationReq deleteItemReq)
        {
            string logSectionName = "DownlaodSet:DeleteItems";
            GenericResp response = new GenericResp();
            response.errList = new List<Error>();
            response.messageName = logSectionName;
            if (deleteItemReq != null)
            {
                // A container operation is turned into a ContainerDeleteRequest with that single
                // container, so it goes down the same path as DeleteContainerItems.
                if (deleteItemReq.operationOn == ContainerItemOpOn.container && deleteItemReq.container != null) {
                    ContainerDeleteRequest orgReq = new ContainerDeleteRequest();
                    orgReq.containers = new List<DM2ContentIndexingDataContract.Container>();
                    orgReq.containers.Add(deleteItemReq.container);
                    if (DeleteDownloadFiles(null, orgReq))
                    {
                        GlobalInitializer.getLogger().DebugLvl(logSectionName, 5, "Deletion successfully...");
                    }
                    else if (errorList.Count() > 0) {//error list has been returned, need to add those as well.
                        response.errList.AddRange(errorList);
                    }
                    else
                    {
                        response.errList.Add(utils.AddError(4510, "DeleteDownloadFiles() returned False...", logSectionName));
                    }
                } else if (DeleteDownloadFiles(deleteItemReq, null))
                {
                    GlobalInitializer.getLogger().DebugLvl(logSectionName, 5, "Deletion successfully...");
                }
                else if (errorList.Count() > 0) {//error list has been returned, need to add those as well.
                    response.errList.AddRange(errorList);
                }                
                else
                {
                    response.errList.Add(utils.AddError(4510, "DeleteDownloadFiles() returned False...", logSectionName));
                }
            }
            else
            {
                response.errList.Add(utils.AddError(4510, "Unable to process this request as the request object is null.", logSectionName));
                GlobalInitializer.getLogger().DebugLvl(logSectionName, 1, "Unable to process this request as the request object is null");
            }
            return response;
        }

        /// <summary>
        /// Deletes every download of the listed containers. Unlike DeleteItems it does not copy
        /// errorList, so a failure shows only as the one 4510 error.
        /// </summary>
        public override GenericResp DeleteContainerItems(ContainerDeleteRequest deletionReq)
        {
            string logSectionName = "DownloadSet:DeleteContainerItems";
            GenericResp response = new GenericResp();
            response.errList = new List<Error>();
            response.messageName = logSectionName;

            if (deletionReq != null)
            {
                if (DeleteDownloadFiles(null, deletionReq))
                {
                    GlobalInitializer.getLogger().DebugLvl(logSectionName, 5, "Deletion successfully...");
                }
                else
                {
                    response.errList.Add(utils.AddError(4510, "DeleteDownloadFiles() returned False...", logSectionName));
                }
            }
            else
            {
                response.errList.Add(utils.AddError(4510, "Unable to process this request as the request object is null.", logSectionName));
                GlobalInitializer.getLogger().DebugLvl(logSectionName, 1, "Unable to process this request as the request object is null");
            }
            return response;
        }

        /// <summary>
        /// Updating items is not done through this container; the result is null.
        /// </summary>
        public override GenericResp UpdateItem(ContainerItemOpearationReq updateItemReq)
        {
            return null;
        }

        /// <summary>
        /// Returns one page of downloads in a set, plus the total count under the same description
        /// filter, so the page and totalHits agree. Any exception, including one from the null
        /// request parts read in the log call, becomes a 1003 error with the exception text.
        /// </summary>
        public override GetContainerItemResp GetItems(GetContainerItemReq pagingContainerReq)
        {
            GetContainerItemResp response = new GetContainerItemResp();
            string logSectionName = "DownloadSet:GetItems";
            GlobalInitializer.getLogger().DebugLvl(logSectionName, 4, " Received input: startIndex [{0}],pagesize [{1}], containerGuid [{2}], orderby clause [{3}]  ", pagingContainerReq.pagingData.startIndex, pagingContainerReq.pagingData.pageSize, pagingContainerReq.containerOpReq.container.containerGuid, pagingContainerReq.pagingData.orderByClause);
            try
            {
                // Converts a zero-based item offset to a one-based page number. Offset 0 is
                // handled apart and gives page 1 without dividing. Example: startIndex 40 and
                // pageSize 20 give 40/20+1 = 3.
                int pageNum = 0;
                if (pagingContainerReq.pagingData.startIndex == 0)
                {
                    pageNum = 1;
                }
                else
                {
                    pageNum = (pagingContainerReq.pagingData.startIndex/pagingContainerReq.pagingData.pageSize)+1;
                }
                // Only the first where-clause whose column name equals Description (ignoring case)
                // is used; other clauses are ignored. A missing filter, clause list or match
                // leaves filter null.
                var filter = pagingContainerReq.filter?.whereClauses?.FirstOrDefault(f => string.Equals(f?.columnName, dmDownload.Columns.Description.ToString(), StringComparison.OrdinalIgnoreCase));
                // exactMatch is true only when the clause exists and ignorePrecise is false. With
                // no clause, ignorePrecise defaults to true, so the result is false and no exact
                // matching is asked for. numPages is fixed at 1.
                response.downloadItems = GetDownLoads(pagingContainerReq.containerOpReq.container.containerGuid, pageNum, pagingContainerReq.pagingData.pageSize, 1, pagingContainerReq.pagingData.orderByClause, filter?.values, !(filter?.ignorePrecise ?? true));
                response.fromResultOffset = pagingContainerReq.pagingData.startIndex;
                // Counts with the same set guid, values and match mode as the page query above.
                response.totalHits = GetDownLoadsCount(pagingContainerReq.containerOpReq.container.containerGuid, filter?.values, !(filter?.ignorePrecise ?? true));
                GlobalInitializer.getLogger().DebugLvl(logSectionName, 5, " Response values: totalhits [{0}], fromResultSetOffset [{1}]", response.totalHits, response.fromResultOffset);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(logSectionName, ex);
                response.errList = new List<Error>();
                response.errList.Add(utils.AddError(1003, ex.ToString(), logSectionName));
            }
            return response;
        }

        /// <summary>
        /// Pages the downloads of an entity by archive status and turns the rows into result items
        /// for that entity's export container. The store also fills totalItems through the ref
        /// argument.
        /// </summary>
        public override GetContainerItemResp GetEntityItems(GetContainerItemReq pagingContainerReq)
        {
            GetContainerItemResp response = new GetContainerItemResp();
            int totalItems = 0;
            int pageNum = 0;
            if (pagingContainerReq.pagingData.startIndex % 10 == 0)
            {
                pageNum = pagingContainerReq.pagingData.startIndex + 1;
            }
            // Uses a fresh parameterless store rather than dwnld, and passes the status parsed
            // from the filter, or -1 when none is given.
            DataTable dt = dmDownload.instance().GetDownLoadItemsByArchiveStatus(pagingContainerReq.entityId,
                pageNum, pagingContainerReq.pagingData.pageSize, GetRestoreStatusFilter(pagingContainerReq.filter),
                pagingContainerReq.pagingData.orderByClause, pagingContainerReq.containerOpReq.userGuid, ref totalItems);
            int entityId = 0;
            string containerGuid = null;
            string archiveInfo = null;
            // Resolves the export container guid for the entity; entityId and archiveInfo are
            // filled through the ref arguments, and entityId goes on to ProcessResult2.
            containerGuid = dmContainerExport.GetContainerGuidForExport(pagingContainerReq.entityId, ref entityId, ref archiveInfo);
            int containerId = new dmContainer().GetContainerId(containerGuid);
            response.resultItems = ProcessResult2(containerId, dt, entityId);
            response.totalHits = totalItems;
            response.fromResultOffset = pagingContainerReq.pagingData.startIndex;
            return response;
        }

        /// <summary>
        /// Reads the restore status filter from the where-clauses. Returns -1 when there is no
        /// filter or no clause named Constants.Status_Filter. Only the first matching clause is
        /// read.
        /// </summary>
        private int GetRestoreStatusFilter(AdvancedFilter filter)
        {
            int statusFilter = -1;
            if (filter != null && filter.whereClauses != null)
            {
                foreach (var fItem in filter.whereClauses)
                {
                    if (Constants.Status_Filter.Equals(fItem.columnName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Every value is parsed into the same variable, so the last value decides
                        // the result. Example: values "1" and "3" give 3.
                        foreach (var item in fItem.values) {
                            Int32.TryParse(item, out statusFilter);
                        }
                        break;
                    }
                }
            }
            return statusFilter;
        }

        /// <summary>
        /// Clears the container link of every download that points at the given container. True
        /// once the store returns a table, even with no ids in it. False for an empty id, a null
        /// table, a failed update or an exception.
        /// </summary>
        public bool UpdateItemsByContainerId(string containerId)
        {
            string logSectionName = "DownloadSet:DeleteContainerItems";
            bool returnvalue = false;

            try
            {
                if (string.IsNullOrEmpty(containerId) == false)
                {
                    // Empty download id and description with the container id in the third
                    // position select by container only; EDMAttribute.None adds no attribute
                    // condition.
                    DataTable dt = this.dwnld.Select(string.Empty, string.Empty, containerId, EDMAttribute.None);
                    if (dt != null && dt.Rows != null)
                    {
                        GlobalInitializer.getLogger().DebugLvl(logSectionName, 5, "DataTable returned count :[{0}]", dt.Rows.Count);
                        returnvalue = true;
                        // Keeps only rows with a non-empty DownLoadID, so blank ids never reach
                        // the update list.
                        var ids = from DataRow val in dt.Rows
                                  select new { dr = val, downloadId = val.Field<string>(dmDownload.Columns.DownLoadID.ToString()) } into a
                                  where !string.IsNullOrEmpty(a.downloadId)
                                  select a.downloadId;
                        if (ids.Count() > 0)
                        {
                            // Ids are joined with ";" because UpdateContainerId takes them as one
                            // delimited string; an empty guid clears the link.
                            string downloadIdLst = string.Join(";", ids.ToArray());
                            if (UpdateContainerId(downloadIdLst, string.Empty))
                            {
                                GlobalInitializer.getLogger().DebugLvl(logSectionName, 5, "ContainerId [{1}] is updated to Empty for the downloadIds : [{0}]", downloadIdLst, containerId);
                            }
                            else
                            {
                                returnvalue = false;
                                GlobalInitializer.getLogger().DebugLvl(logSectionName, 2, "ContainerId [{1}] failed to update as Empty for the downloadIds : [{0}]", downloadIdLst, containerId);
                            }
                        }
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(logSectionName, 1, "DataTable returned is null");
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(logSectionName, 1, "Unable to process this request as the request object is null");
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(logSectionName, ex);
            }

            return returnvalue;
        }


        /// <summary>
        /// Pages the store's set items and converts them. Converting also refreshes job-driven
        /// statuses, so listing can trigger status writes. Subclasses can override it to change the
        /// source of the page.
        /// </summary>
        protected virtual GDownLoadItems GetDownLoads(string downLoadSetID, int startPageNumber, int itemsOnPage, int numPages, string orderByClause, List<string> downloadNamesFilter = null, bool exactMatch = false)
        {
            DataTable dt = dwnld.SelectDownLoadSetItems(downLoadSetID, startPageNumber, itemsOnPage, numPages, orderByClause, downloadNamesFilter, exactMatch);
            return GetDownloadItemsFromDataTable(dt);
        }

        /// <summary>
        /// Updates the status of items still waiting on a restore job from the job service's
        /// answer. Returns only the items whose status actually changed, so unchanged rows cause no
        /// database write. Jobs that are not in the dictionary are skipped.
        /// </summary>
        private List<GDownLoadItem> MapJobToDownloadStatus(JobStatusResponse jobStatusResp, Dictionary<int, GDownLoadItem> downloadItemByJobId)
        {
            List<GDownLoadItem> needStatusUpdate = new List<GDownLoadItem>();
            GDownLoadItem downLoadItem = null;
            int currentStatus = 0;
            if (jobStatusResp != null && jobStatusResp.jobStatusList != null && jobStatusResp.jobStatusList.Count > 0)
            {
                GlobalInitializer.getLogger().DebugLvl("DownLoadSet.MapJobToDownloadStatus", 4, "Obtained job status for #[{0}] number of items from CS DB.", jobStatusResp.jobStatusList.Count);
                foreach (var jobInfo in jobStatusResp.jobStatusList)
                {
                    if (downloadItemByJobId.ContainsKey(jobInfo.jobId))
                    {
                        downLoadItem = downloadItemByJobId[jobInfo.jobId];
                        // The status from before the switch is kept so a change can be detected
                        // after it. Job states that have no case leave the status as it was.
                        currentStatus = downLoadItem.status;
                        switch (jobInfo.status)
                        {
                            case EJobStatus.Waiting:
                                downLoadItem.status = 0;
                                break;
                            case EJobStatus.Running:
                                downLoadItem.status = 1;
                                break;
                            case EJobStatus.Suspended:
                                downLoadItem.status = 2;
                                break;
                            case EJobStatus.Completed:
                                // Completed becomes 100 only when every item succeeded. Example: 5
                                // of 5 gives 100, 4 of 5 gives 101.
                                downLoadItem.status = (downLoadItem.successItemsCount == downLoadItem.totalItemsCount) ? 100 : 101;
                                break;
                            case EJobStatus.CompletedWithErrors:
                                downLoadItem.status = 101;
                                break;
                            case EJobStatus.Failed:
                                downLoadItem.status = 502;
                                break;
                            case EJobStatus.Killed:
                                downLoadItem.status = 503;
                                break;
                        }
                        GlobalInitializer.getLogger().DebugLvl("DownLoadSet.MapJobToDownloadStatus", 5, "Translated job status[{3}] to download status: [{0}] for download name:[{1}] or download id:[{2}] for which total count:[{4}] and success item count:[{5}]",
                            jobInfo.status, downLoadItem.description, downLoadItem.downLoadID, jobInfo.status.ToString(), downLoadItem.totalItemsCount, downLoadItem.successItemsCount);

                        // Only a real change is queued. A waiting job that is still waiting keeps
                        // 0 and is not written back.
                        if (currentStatus != downLoadItem.status)
                        {
                            needStatusUpdate.Add(downLoadItem);
                        }
                    }
                }
            }
            return needStatusUpdate;
        }

        /// <summary>
        /// Count under the same filter rules as GetDownLoads, used for totalHits.
        /// </summary>
        private int GetDownLoadsCount(string downLoadSetID, List<string> downloadFilters = null, bool exactMatch = false)
        {
            return dwnld.GetDownLoadSetItemsCount(downLoadSetID, downloadFilters, exactMatch);
        }

        /// <summary>
        /// Builds a comma-separated list of ids, each wrapped in single quotes, with no trailing
        /// comma. Example: ids A and B give 'A','B'. A null list is caught and logged, and the
        /// empty string is returned.
        /// </summary>
        private string getDownloadIds(GDownLoadItems downloadItems)
        {
            string downLoadIDStr = string.Empty;
            try
            {
                for (int index = 0; index < downloadItems.items.Count; index++)
                {
                    var item = downloadItems.items[index];
                    if (index == downloadItems.items.Count - 1)
                    {
                        downLoadIDStr = downLoadIDStr + "'" + item.downLoadID + "'";
                    }
                    else
                    {
                        downLoadIDStr = downLoadIDStr + "'" + item.downLoadID + "'" + ",";
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl("DownLoadSet:getDownloadIds", 1, "Error while creating download id lists:{0}", ex.Message);
            }
            return downLoadIDStr;
        }
        #endregion
        /// <summary>
        /// Collects the ids to delete from one of the two requests, looks up their stored paths,
        /// and deletes files and rows. The item request takes precedence when both are given.
        /// Returns false when no ids are found or when an exception occurs. Returns true when the
        /// ids match no stored rows.
        /// </summary>
        private bool DeleteDownloadFiles(ContainerItemOpearationReq deleteItemReq, ContainerDeleteRequest deletionReq)
        {
            bool returnValue = false;
            GlobalInitializer.getLogger().DebugLvl("DownLoadSet:DeleteDownloadFiles", 5, "Request received");
            try
            {
                String downloadIds = string.Empty;
                string downLoadSetIds = string.Empty;

                // Item deletion fills downloadIds; container deletion below fills downLoadSetIds.
                // Only one of the two is ever set in a call.
                if (deleteItemReq != null) {
                    GlobalInitializer.getLogger().DebugLvl("DownLoadSet:DeleteDownloadFiles", 5, "Request for delete download items");
                    if (deleteItemReq.downloadItems != null && deleteItemReq.downloadItems.items != null
                        && deleteItemReq.downloadItems.items.Count > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl("DownLoadSet:DeleteDownloadFiles", 4, "DownloadItems count : [{0}] ", deleteItemReq.downloadItems.items.Count);
                        List<string> downloadIdLst = new List<string>();
                        foreach (var item in deleteItemReq.downloadItems.items)
                        {
                            string downloadId = item.downLoadID;
                            if (!string.IsNullOrEmpty(downloadId))
                            {
                                // Duplicate and empty ids are dropped before joining, so a
                                // repeated id is sent to the store once.
                                if (!downloadIdLst.Contains(downloadId))
                                {
                                    downloadIdLst.Add(downloadId);
                                }
                            }
                        }
                        downloadIds = utils.GetStringFromList(downloadIdLst, Constants.SEMICOLON_SEPARATOR);
                    }
                    else {
                        GlobalInitializer.getLogger().DebugLvl("DownLoadSet:DeleteDownloadFiles", 4, "No downloaditems available");
                    }
                }
                else if (deletionReq != null) 
                {
                    GlobalInitializer.getLogger().DebugLvl("DownLoadSet:DeleteDownloadFiles", 5, "Request for delete download contaienr");
                    if (deletionReq.containers != null && deletionReq.containers.Count > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl("DownLoadSet:DeleteDownloadFiles", 4, "Download SEt count : [{0}] ", deletionReq.containers.Count);
                        List<string> downloadIdLst = new List<string>();
                        foreach (var item in deletionReq.containers)
                        {
                            // The container guid is used as the download-set id here.
                            string downloadId = item.containerGuid;
                            if (!string.IsNullOrEmpty(downloadId))
                            {
                                if (!downloadIdLst.Contains(downloadId))
                                {
                                    downloadIdLst.Add(downloadId);
                                }
                            }
                        }
                        downLoadSetIds = utils.GetStringFromList(downloadIdLst, Constants.SEMICOLON_SEPARATOR);
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("DownLoadSet:DeleteDownloadFiles", 4, "No download SEt items available");
                    }
                }
                else {
                    GlobalInitializer.getLogger().DebugLvl("DownLoadSet:DeleteDownloadFiles", 4, "Invalid input. As both items and contaienr request are null");
                }

                // With no ids at all, returnValue stays false, so DeleteItems and
                // DeleteContainerItems report a failure.
                if (string.IsNullOrEmpty(downloadIds) && string.IsNullOrEmpty(downLoadSetIds)) {
                    GlobalInitializer.getLogger().DebugLvl("DownLoadSet:DeleteDownloadFiles", 4, "PerformDeleteOperation() wil not be called..");
                }
                else
                {
                    List<DeleteDMDownload> deleteDownloadList =  PopulateDeleteStructure(downloadIds, downLoadSetIds);

                    // Null means PopulateDeleteStructure hit an exception; an empty list means the
                    // lookup found no rows, which counts as success below.
                    if (deleteDownloadList == null)
                    {
                        GlobalInitializer.getLogger().DebugLvl("DownLoadSet:DeleteDownloadFiles", 5, "deleteDownloadList is null ");
                        returnValue = false;
                    }
                    else if(deleteDownloadList.Count > 0)
                    {
                        returnValue = deleteAndUpdateDataBase(deleteDownloadList);
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("DownLoadSet:DeleteDownloadFiles", 5, "deleteDownloadList is count is 0....");
                        returnValue = true; // no download Ids were found. Deleting Container as it is UI request..
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException( "DownLoadSet:DeleteDownloadFiles", ex);
            }
            GlobalInitializer.getLogger().DebugLvl("DownLoadSet:DeleteDownloadFiles", 5, "Response sent with returnValue :[{0}]", returnValue);
            return returnValue;
        }

        /// <summary>
        /// Turns delimited id strings into one DeleteDMDownload per distinct download id, with its
        /// destination and cab paths. Empty input or no rows gives an empty list. Null is returned
        /// only after an exception, so callers can tell failure from "nothing found".
        /// </summary>
        private List<DeleteDMDownload> PopulateDeleteStructure(string downloadIdList, string downloadSetIdList)
        {
            List<DeleteDMDownload> deleteDownloadList = new List<DeleteDMDownload>();
            GlobalInitializer.getLogger().DebugLvl("DownLoadSet:PopulateDeleteStructure", 5, "Request received");
            try
            {
                if (string.IsNullOrEmpty(downloadIdList) && string.IsNullOrEmpty(downloadSetIdList))
                {
                    GlobalInitializer.getLogger().DebugLvl("DownLoadSet:PopulateDeleteStructure", 5, "Both downloadIdList and downloadSetIdList are null ");
                }
                else
                {

                    // GetAllPaths resolves both plain download ids and set ids to the rows of
                    // their downloads, so one pass covers both kinds of request.
                    DataTable dt = dmDownload.instance().GetAllPaths(downloadIdList, downloadSetIdList);
                    if (dt != null && dt.Rows!=null && dt.Rows.Count > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl("DownLoadSet:PopulateDeleteStructure", 5, "Total row : [{0}] ", dt.Rows.Count);

                        DeleteDMDownload deleteDownloadStructure = null;
                        foreach (DataRow row in dt.Rows)
                        {
                            
                            if (row[dmDownload.Columns.DownLoadID.ToString()] != DBNull.Value) {
                                string downloadId =row[dmDownload.Columns.DownLoadID.ToString()].ToString();
                                if (!string.IsNullOrEmpty(downloadId)) {
                                    // When several rows share a download id, the first row's paths
                                    // are kept and the rest are ignored. A DBNull path leaves that
                                    // field null.
                                    if (!deleteDownloadList.Exists(item => item.downloadId == downloadId))
                                    {//check if file does not exists in list(most probable scenario).                                        
                                        deleteDownloadStructure = new DeleteDMDownload();
                                        deleteDownloadStructure.downloadId = downloadId;
                                        if (row[dmDownload.Columns.DestinationPath.ToString()] != DBNull.Value)
                                        {
                                            deleteDownloadStructure.destinationPath = row[dmDownload.Columns.DestinationPath.ToString()].ToString();
                                        }
                                        if (row[dmDownload.Columns.CabPath.ToString()] != DBNull.Value)
                                        {
                                            deleteDownloadStructure.cabFilePath = row[dmDownload.Columns.CabPath.ToString()].ToString();
                                        }
                                        deleteDownloadList.Add(deleteDownloadStructure);

                                    }
                                }                               
                            }
                        }
                    }
                    else {
                        GlobalInitializer.getLogger().DebugLvl("DownLoadSet:PopulateDeleteStructure", 5, "DataTable is null or no rows..");
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException( "DownLoadSet:PopulateDeleteStructure", ex);
                deleteDownloadList = null;
            }
            GlobalInitializer.getLogger().DebugLvl("DownLoadSet:PopulateDeleteStructure", 5, "Response sent ..");
            return deleteDownloadList;
        }

        /// <summary>
        /// Deletes each item's cab and destination files, then removes the rows through DeleteBulk
        /// in batches of ten. The result is false if any batch fails, any file stays, or an
        /// exception occurs. A null list returns true.
        /// </summary>
        private bool deleteAndUpdateDataBase(List<DeleteDMDownload> inputList)
        {
            bool status = true; //true = pass false = fail.
            bool hasError = false;
            GlobalInitializer.getLogger().DebugLvl("DownLoadSet:deleteAndUpdateDataBase", 5, "Request received");
            try
            {
                if (inputList != null)
                {

                    bool isFailedToDeleteAnyFile = false;
                    IdmDownLoad idmDownload = dmDownload.instance();
                    List<DeleteDMDownload> subSet = new List<DeleteDMDownload>();
                    foreach (DeleteDMDownload item in inputList)
                    {
                        // A path is blanked when it is empty, the file is absent, or the delete
                        // succeeds. A path that remains non-empty marks a file that could not be
                        // removed and is still sent in the batch.
                        if (string.IsNullOrEmpty(item.cabFilePath) || ((CVFile.Exists(item.cabFilePath) == false) || (FileOperation.DeleteFile(item.cabFilePath))))
                        {//pass delete by populating empty file. if file is not delted stored procedure would not be able update the database, which is correct.
                            item.cabFilePath = string.Empty;
                        }
                        if (string.IsNullOrEmpty(item.destinationPath) || ((CVFile.Exists(item.destinationPath) == false) || FileOperation.DeleteFile(item.destinationPath)))
                        {//pass delete by populating empty file. if file is not delted stored procedure would not be able update the database, which is correct.
                            item.destinationPath = string.Empty;
                        }
                        // Once one item has kept a path the flag stays set; it is checked only
                        // until then.
                        if (isFailedToDeleteAnyFile == false)
                        {
                            if (!string.IsNullOrEmpty(item.destinationPath) || !string.IsNullOrEmpty(item.cabFilePath))
                            {
                                isFailedToDeleteAnyFile = true;
                            }
                        }
                        // A batch is sent each time ten items have been collected. Example: 23
                        // items give batches of 10 and 10 here and a final 3 after the loop.
                        subSet.Add(item);
                        if (subSet.Count == 10)
                        {
                            string batchCommand = this.CreateXml(subSet);
                            hasError = (!idmDownload.DeleteBulk(batchCommand));
                            subSet.Clear();
                        }
                        // A failed batch stops the loop, so later items are neither deleted nor
                        // sent. Files of items already handled in the current partial batch may be
                        // gone while their rows remain.
                        if (hasError)
                        {
                            GlobalInitializer.getLogger().DebugLvl("DownLoadSet:deleteAndUpdateDataBase", 2, "DeleteBulk returned false..");
                            break;
                        }
                    }
                    // Sends the leftover partial batch, unless a full batch already failed.
                    if (hasError == false && subSet.Count > 0)
                    {
                        string batchCommand = this.CreateXml(subSet);
                        hasError = (!idmDownload.DeleteBulk(batchCommand));
                        subSet.Clear();
                    }
                    //if some or all files could not be deleted, the client is told through an error object.
                    if (isFailedToDeleteAnyFile)
                    {
                        errorList.Add(utils.AddError(5503, "Some/All files couldnot be deleted. May not have permission or other process is using the file..", "DownLoadSet:deleteAndUpdateDataBase"));
                    }
                    GlobalInitializer.getLogger().DebugLvl("DownLoadSet:deleteAndUpdateDataBase", 5, "hasError :[{0}], isFailedToDeleteAnyFile : [{1}]", hasError, isFailedToDeleteAnyFile);
                    // Row and file problems are reported together as one false. The file case is
                    // also recorded in errorList for DeleteItems to return.
                    status = !(hasError || isFailedToDeleteAnyFile);
                }
                else {
                    GlobalInitializer.getLogger().DebugLvl("DownLoadSet:deleteAndUpdateDataBase", 5, "Input in null... ");
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("DownLoadSet:deleteAndUpdateDataBase", ex);
                status = false;
            }
            GlobalInitializer.getLogger().DebugLvl("DownLoadSet:deleteAndUpdateDataBase", 5, "Response sent .. with value = {0}", status);
            return status;
        }

        /// <summary>
        /// Serialises the items as a DownloadItems root with one DownloadItem child per entry,
        /// holding downloadId, destinationPath and cabFilePath elements, in that order. A blanked
        /// path gives an empty element. A null list or an exception returns the empty string.
        /// </summary>
        private string CreateXml(List<DeleteDMDownload> deleteList)
        {
            string xmlString = string.Empty;
            try
            {
                if (deleteList != null )
                {
                    XmlDocument manifestDoc = new XmlDocument();
                    XmlNode manifestElement = manifestDoc.CreateElement("DownloadItems");
                    manifestDoc.AppendChild(manifestElement);
                    XmlNode node;
                    foreach (DeleteDMDownload item in deleteList)
                    {
                        node = manifestDoc.CreateElement("DownloadItem");
                        manifestElement.AppendChild(node);
                        XmlNode child;
                        child = manifestDoc.CreateElement("downloadId");
                        child.AppendChild(manifestDoc.CreateTextNode(item.downloadId));
                        node.AppendChild(child);
                        child = manifestDoc.CreateElement("destinationPath");
                        child.AppendChild(manifestDoc.CreateTextNode(item.destinationPath));
                        node.AppendChild(child);
                        child = manifestDoc.CreateElement("cabFilePath");
                        child.AppendChild(manifestDoc.CreateTextNode(item.cabFilePath));
                        node.AppendChild(child);
                    }
                    // WriteContentTo writes the nodes without an XML declaration, so the string
                    // starts with the root element.
                    StringWriter writer = new StringWriter();
                    manifestDoc.WriteContentTo(new XmlTextWriter(writer));
                    GlobalInitializer.getLogger().DebugLvl("DownLoadSet:CreateXml", 5, "XMl : [{0}]", writer.ToString());
                    xmlString = writer.ToString();
                }
                else {
                    GlobalInitializer.getLogger().DebugLvl("DownLoadSet:CreateXml", 5, "Input in null... ");
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("DownLoadSet:CreateXml", ex);
            }
            return xmlString;
        }
        /// <summary>
        /// Maps each row to a GDownLoadItem, adjusts type-6 items from the process list, and looks
        /// up user names. It then refreshes items whose restore job is still at status 0 to 2 from
        /// the job service. An empty or null table gives a GDownLoadItems whose items were never
        /// assigned.
        /// </summary>
        protected GDownLoadItems GetDownloadItemsFromDataTable(DataTable dt)
        {
            GDownLoadItems items = new GDownLoadItems();
            if (dt != null && dt.Rows.Count > 0)
            {
                // Item counts are read only when both count columns are present; otherwise they
                // stay at their defaults.
                bool hasCount = dt.Columns.Contains(dmDownload.Columns.TotalItemsInDownLoad.ToString()) && dt.Columns.Contains(dmDownload.Columns.SuccessItemsInDownLoad.ToString());
                Dictionary<int, GDownLoadItem> downloadItemByJobId = new Dictionary<int, GDownLoadItem>();
                List<int> jobIds = new List<int>();
                List<GDownLoadItem> generalItems = new List<GDownLoadItem>();
                // The process list is taken once for the whole table, so every row is checked
                // against the same snapshot.
                Process[] processList = Process.GetProcesses();
                var hasJobEndTime = dt.Columns.Contains(dmJob.Columns.JobEndTime.ToString());
                foreach (DataRow downLoadRow in dt.Rows)
                {
                    GDownLoadItem item = new GDownLoadItem();
                    item.attribute = Convert.ToInt32(downLoadRow["Attribute"]);
                    item.containerID = downLoadRow["ContainerID"].ToString();
                    // A null CreateTime falls back to 1970-01-01 and is then reported as "0"
                    // instead of being converted.
                    DateTime startTimeEpoch = new DateTime(1970, 1, 1);
                    var createDateTime = downLoadRow.Field<DateTime?>("CreateTime") ?? startTimeEpoch;
                    long createUnixTime = ((startTimeEpoch == createDateTime) ? 0 : WebUtilities.getUnixTimeFromDateTime(createDateTime));
                    item.createTime = createUnixTime.ToString();
                    item.description = downLoadRow[dmDownload.Columns.Description.ToString()].ToString();
                    item.destinationPath = downLoadRow[dmDownload.Columns.DestinationPath.ToString()].ToString();
                    item.downLoadID = downLoadRow[dmDownload.Columns.DownLoadID.ToString()].ToString();
                    item.downLoadSetID = downLoadRow[dmDownload.Columns.DownLoadSetID.ToString()].ToString();
                    item.downloadTime = downLoadRow[dmDownload.Columns.DownLoadTime.ToString()].ToString();
                    item.fileSizeKB = Convert.ToInt64(downLoadRow[dmDownload.Columns.FileSizeKB.ToString()]);
                    item.fileType = Convert.ToInt32(downLoadRow[dmDownload.Columns.FileType.ToString()]);
                    item.restoreJobID = Convert.ToInt32(downLoadRow[dmDownload.Columns.RestoreJobID.ToString()]);
                    item.status = Convert.ToInt32(downLoadRow[dmDownload.Columns.Status.ToString()]);
                    // A null RetentionDays is shown as -1.
                    item.retentionDays = downLoadRow.Field<int?>(dmDownload.Columns.RetentionDays.ToString()) ?? -1;
                    // The job end-time column, when the table has it, carries the text that
                    // applyExportHtmlStatusLogic parses for process ids; without the column the
                    // text is empty and no process id is found.
                    string results = (hasJobEndTime) ? Convert.ToString(downLoadRow[dmJob.Columns.JobEndTime.ToString()]) : string.Empty;

                    if (hasCount)
                    {
                        item.totalItemsCount = Convert.ToInt32(downLoadRow[dmDownload.Columns.TotalItemsInDownLoad.ToString()]);
                        item.successItemsCount = Convert.ToInt32(downLoadRow[dmDownload.Columns.SuccessItemsInDownLoad.ToString()]);
                    }
                    // Only file type 6 gets the process and timeout checks, and this runs before
                    // the job check below, so a changed status can move the item out of the status
                    // 0 to 2 range.
                    if (6 == item.fileType)
                    {
                        applyExportHtmlStatusLogic(item, createDateTime, results, processList);
                    }
                    if (item.restoreJobID > 0 && item.status <= 2)//let's only care about queued, running or paused jobs. No need to know for complete ones..
                    {
                        GlobalInitializer.getLogger().DebugLvl("DownLoadSet:GetDownloadItemsFromDataTable", 5, "Found job #{0} for download desc:[{1}] and download id:[{2}] for"
                            + " which status needs to be determined, current status:[{3}]", item.restoreJobID, item.description, item.downLoadID, item.status);
                        jobIds.Add(item.restoreJobID);
                        downloadItemByJobId[item.restoreJobID] = item;
                    }
                    item.userGUID = downLoadRow["UserGUID"].ToString();
                    int accountId = 0;
                    string userGUID = item.userGUID;
                    string accountName = string.Empty;
                    // Resolves the display name from the row's user guid. When the lookup fails,
                    // userName stays unset.
                    if (dmSecurity.GetUserInfo(ref accountId, ref userGUID, ref accountName))
                    {
                        item.userName = accountName;
                    }
                    generalItems.Add(item);
                }

                if (jobIds.Count > 0)
                {
                    try
                    {
                        // One job-service call covers every pending job. A failure here is logged
                        // and the items keep the statuses from the table.
                        JobStatusResponse jobStatusResp = new JobStatus().GetStatusForJobs(jobIds);
                        List<GDownLoadItem> needDownloadStatusUpdate = MapJobToDownloadStatus(jobStatusResp, downloadItemByJobId);
                        if (needDownloadStatusUpdate.Count > 0)
                        {
                            IdmDownLoad idmDownloadForStatusUpdate = dmDownload.instance();
                            GlobalInitializer.getLogger().DebugLvl("DownLoadSet:GetDownloadItemsFromDataTable", 4, "Will be updating status for #[{0}] number of download entries using separate threads", needDownloadStatusUpdate.Count);
                            foreach (GDownLoadItem eachDownloadItem in needDownloadStatusUpdate)
                            {
                                // Each changed item is written on its own thread, and the method
                                // returns without waiting. The items already carry the new status,
                                // so this response shows it before the database write finishes.
                                Thread updateDownloadStatus = new Thread(() => {
                                    try
                                    {
                                        // All threads share one store instance, so the lock keeps
                                        // the updates one at a time on it.
                                        lock (idmDownloadForStatusUpdate)
                                        {
                                            idmDownloadForStatusUpdate.UpdateDownloadStatus(eachDownloadItem.downLoadID, eachDownloadItem.status);
                                        }
                                    }
                                    catch (Exception threadEx)
                                    {
                                        GlobalInitializer.getLogger().logException("DownLoadSet:GetDownloadItemsFromDataTable", threadEx);
                                    }
                                });
                                updateDownloadStatus.Start();
                            }
                        }
                    }
                    catch (Exception ex) {
                        GlobalInitializer.getLogger().logException("DownLoadSet:GetDownloadItemsFromDataTable", ex);
                    }
                }
                items.items = generalItems;
            }

            return items;
        }

        /// <summary>
        /// Adjusts a type-6 item's status from the process ids stored in its job result text and
        /// from elapsed time since creation. The timeout is read from a setting with a default of 5
        /// minutes. Any exception is logged and leaves the status as it was.
        /// </summary>
        private static void applyExportHtmlStatusLogic(GDownLoadItem item, DateTime createDateTime, string results, Process[] runningProcesses)
        {
            int processId = 0;
            int phpProcessId = 0;
            bool hasProcessId = false;
            bool hasPhpProcessId = false;
            try
            {
                // The text is read as a query string. Each id counts only when its key is present
                // and it parses to a positive integer.
                if (!string.IsNullOrWhiteSpace(results) && results.Contains("ProcessID"))
                {
                    var parsedResult = System.Web.HttpUtility.ParseQueryString(results);
                    if (parsedResult != null && parsedResult.Count > 0)
                    {
                        if (parsedResult.AllKeys.Contains("ProcessID", StringComparer.InvariantCultureIgnoreCase))
                        {
                            hasProcessId = int.TryParse(parsedResult["ProcessID"], out processId) && processId > 0;
                        }
                        if (parsedResult.AllKeys.Contains("PhpProcessID", StringComparer.InvariantCultureIgnoreCase))
                        {
                            hasPhpProcessId = int.TryParse(parsedResult["PhpProcessID"], out phpProcessId) && phpProcessId > 0;
                        }
                    }
                }
                // Looks the stored ids up in the snapshot; a process that has exited gives null.
                var cvExportProcess = (processId > 0) ? runningProcesses.FirstOrDefault(p => p.Id == processId) : null;
                var phpProcess = (phpProcessId > 0) ? runningProcesses.FirstOrDefault(p => p.Id == phpProcessId) : null;
                var timeout = dmSetting.GetIntegerDMSetting("FailedToStartExportToHTMLInMinutes", 5);
                if (cvExportProcess != null && !string.IsNullOrWhiteSpace(cvExportProcess.StartInfo.Arguments)
                    && cvExportProcess.StartInfo.Arguments.ToLower().Contains(item.downLoadID.ToLower()))
                {
                    cvExportProcess = null;
                }
                if (phpProcess != null && !string.IsNullOrWhiteSpace(phpProcess.StartInfo.Arguments)
                    && phpProcess.StartInfo.Arguments.ToLower().Contains(item.downLoadID.ToLower()))
                {
                    phpProcess = null;
                }
                // Status 0 turns into 50 once the item is at least one timeout old, measured
                // against UtcNow. Example: created 10:00 with the default 5 gives 50 from 10:05
                // on.
                if (item.status == 0)
                {
                    if (createDateTime.AddMinutes(timeout) <= DateTime.UtcNow)
                    {
                        item.status = 50;
                        GlobalInitializer.getLogger().DebugLvl("DownLoadSet::applyExportHtmlStatusLogic", 1,
                            "Download ID [{0}] with name [{1}] considered as failed to start as process has not started for more than {2} minutes",
                            item.downLoadID, item.description, timeout);
                    }
                }
                else if (item.status == 2)
                {
                    // Status 2 is only re-evaluated when an export process id was stored.
                    if (hasProcessId && cvExportProcess == null) //Show log only if export2html process flag is set.
                    {
                        GlobalInitializer.getLogger().DebugLvl("DownLoadSet::applyExportHtmlStatusLogic", 1,
                            "INFO: CVExportSearchResults.exe process is not running for export named [{1}] with Download ID [{0}]. Checking if PHP process is running..",
                            item.downLoadID, item.description);

                        // With no PHP process id recorded, the item becomes 50 after twice the
                        // timeout, and 502 earlier when no PHP process is matched.
                        if (!hasPhpProcessId)
                        {
                            if (createDateTime.AddMinutes(timeout * 2) <= DateTime.UtcNow)
                            {
                                item.status = 50;
                                GlobalInitializer.getLogger().DebugLvl("DownLoadSet::applyExportHtmlStatusLogic", 1,
                                    "Download ID [{0}] with name [{1}] considered as failed to start as PHP process not started for more than {2} minutes",
                                    item.downLoadID, item.description, timeout * 2);
                            }
                            else if (phpProcess == null)// will be true if CVExportSearchResults has completed but that will trigger next step
                            {
                                GlobalInitializer.getLogger().DebugLvl("DownLoadSet::applyExportHtmlStatusLogic", 1,
                                    "PHP process not found but status is in-progress in db for Download ID [{0}]. Export with name [{1}] considered as failed.",
                                    item.downLoadID, item.description);

                                item.status = 502;
                            }
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("DownLoadSet::applyExportHtmlStatusLogic", ex);
            }
        }

        /// <summary>
        /// Stores both process ids for a job as query-string pairs under the same ProcessID and
        /// PhpProcessID keys that applyExportHtmlStatusLogic reads back, together with the new job
        /// state. Returns the store's result.
        /// </summary>
        public static bool updateExportJobDetails(string jobID, int cvExportProcessId, int phpProcessId, EDMJobState state)
        {
            string results = HttpUtil.ToQueryString(new System.Collections.Specialized.NameValueCollection()
            {
                { "ProcessID", cvExportProcessId.ToString() },
                { "PhpProcessID", phpProcessId.ToString() }
            });
            return new dmDownload().updateExportJobDetails(jobID, results, state);
        }
    }
}
