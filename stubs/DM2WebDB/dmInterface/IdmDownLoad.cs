// Stand-in for the management server's downloads interface (implemented by dmDownload).
using System.Collections.Generic;
using System.Data;

namespace DM2WebDB.dmInterface
{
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

        DataTable Select(string downloadId, string description, string downloadSetId, EDMAttribute attribute);

        DataTable SelectDownLoadSetItems(string downloadSetId, int startPageNumber, int itemsOnPage, int numPages, string orderByClause, List<string> downloadNamesFilter, bool exactMatch);

        int GetDownLoadSetItemsCount(string downloadSetId, List<string> downloadNamesFilter, bool exactMatch);

        DataTable GetDownLoadItemsByArchiveStatus(int downloadSetId, int pageNum, int pageSize, int restoreStatus, string orderByClause, string userGuid, ref int totalItems);

        DataTable GetAllPaths(string downloadIdList, string downloadSetIdList);

        DataTable GetDownLoadItems(string downloadId, int pageNum, int pageSize, int numPages, string orderByClause);

        long GetDownLoadItemsCount(string downloadId, dmResultSet.ERestoreStatus status);

        bool DeleteBulk(string batchXml);
    }
}
