// Stand-in for the management server's data-access interfaces (each implemented by its dm class).
using System.Collections.Generic;
using System.Data;

namespace DM2WebDB
{
    public static class dmInterface
    {
        public interface IdmContainerItem
        {
            DataSet InsertBulk(string containerGuid, string queryId, string userGuid, DataTable items, string bulkFilePath, bool enableSearchIndexUpdate, bool isCompliancePolicy, ref int insertedCount);

            DataTable GetResultSet(string containerGuid, int pageNum, int pageSize, string orderByClause, bool fetchEmails, bool fetchFiles);

            DataTable GetResultSet(string containerGuid, int pageNum, int pageSize, int numPages, string orderByClause, bool fetchEmails, bool fetchFiles);

            long GetRestoreBinItemCount(string containerGuid, bool fetchEmails, bool fetchFiles);

            int GetRestoreBinItemCount(string containerGuid, dmResultSet.ERestoreStatus status);

            bool deleteResultSetItemsBulk(string resultItemIds, string containerGuid);

            DataTable SelectNonRestoredItemsByContainerId(string containerGuid);

            bool GetResultSetWithGrouping(dmResultSet.GetItems items);
        }

        public interface IdmDownLoad
        {
            bool Insert();

            bool AddDownloadResultBulk(string downloadId, string resultSetXml);

            bool UpdateDownloadDescription(string downloadId, string description);

            bool UpdateRestoreJobID(string downloadId, int restoreJobId);

            bool Update(string downloadId, int restoreJobId, string destinationPath, long fileSizeKB, string description, EDMDownload attribute, int fileType = 0);

            bool UpdateContainerId(string downloadIds, string containerGuid);

            bool UpdateCabFilePath(string downloadId, string cabPath);

            void UpdateDownloadStatus(string downloadId, int status);

            bool IsDescriptionUsed(string userGuid, string description, string downloadSetId);

            DataTable Select(string downloadId, string description, string downloadSetId);

            DataTable Select(string userGuid, string downloadId, string containerId, EDMAttribute attribute);

            DataTable SelectDownLoadSetItems(string downloadSetId, int startPageNumber, int itemsOnPage, int numPages, string orderByClause, List<string> downloadNamesFilter, bool exactMatch);

            int GetDownLoadSetItemsCount(string downloadSetId, List<string> downloadNamesFilter, bool exactMatch);

            DataTable GetDownLoadItemsByArchiveStatus(string downloadSetId, int pageNum, int pageSize, int restoreStatus, string orderByClause, string userGuid, ref int totalItems);

            DataTable GetAllPaths(string downloadIdList, string downloadSetIdList);

            DataTable GetDownLoadItems(string downloadId, int pageNum, int pageSize, int numPages, string orderByClause);

            int GetDownLoadItemsCount(string downloadId, dmResultSet.ERestoreStatus status);

            bool DeleteBulk(string batchXml);
        }

        public interface IdmEntityToken
        {
            object getEntityTokenList();
        }

        public interface IdmLegalHoldItemsToBackup
        {
            int GetLegalHoldItemsCount(string legalHoldId, string backupStatus, bool includeEmails, bool includeFiles);

            long GetLegalHoldItemsSize(string legalHoldId, string backupStatus, bool includeEmails = true, bool includeFiles = true);

            DataTable GetLegalHoldItemsList(string legalHoldId, int startIndex, int batchLimit, string orderBy, string backupStatus, bool includeEmails, bool includeFiles);

            DataTable MoveFailedLegalHoldItems(string legalHoldId, string reviewSetGuid, string userGuid);

            bool PruneLegalHoldItemsToBackup(string legalHoldId, int jobId);
        }

        public interface IdmQuery
        {
            bool Insert();

            bool Delete();

            DataTable Select(string userGuid, string queryName, string queryId, dmQuery.DMQueryAttributes attribute);

            DataTable Select(string userGuid, string queryName, dmQuery.DMQueryAttributes attribute, string containerGuid);

            DataTable Select(string userGuid, dmQuery.DMQueryAttributes attribute, string containerGuid, int startIndex, int pageSize, string orderBy, ref int totalRows, string searchText);

            int getUserQueryCount(string userGuid);
        }

        public interface IdmSchedule
        {
            DM2ContentIndexingMsg.ComplianceDirectorResp SubmitRestoreToScheduler(StartPowerRstSearchReq request, object restoreItems, bool isRemoteRestore, string userGuid, bool folderRestore, int restoreType = 0);

            int SubmitRestoreToScheduler(CVGuiMsg.InsertPowerRstSearchPathReq restoreItems, string userGuid, int batchLimit, int restoreType);

            int SubmitRestoreToScheduler(CVGuiMsg.InsertPowerRstSearchPathReq restoreItems);
        }

        public interface IdmSecurity
        {
            DM2ContentIndexingDataContract.GetAllUserAndGroupListResp getDiscoveryComplianceUsersAndGroups(DM2ContentIndexingDataContract.GetAllUserAndGroupListReq req);
            DataTable GetSuggestion(string name, int offset, int pageSize);

            DataRow[] GetProvider(string domainName);

            DM2ContentIndexingDataContract.UserInfo GetMasterUserCredentialForBrowse();

            DataTable getBrowseClientsContents(string userId, long fromTime, long toTime, int clientId, int serviceType, string mailboxOrNfsName, int needFiltering);

            DM2ContentIndexingMsg.GetBrowseIndexingPathResp getBrowseIndexingPath(DM2ContentIndexingMsg.GetBrowseIndexingPathReq request, string userGuid = null);
        }

        public interface IdmSetting
        {
            object GetSetting(string name);
        }
    }
}
