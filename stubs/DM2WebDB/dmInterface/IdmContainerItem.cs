// Stand-in for the management server's container-items interface (implemented by dmRestoreBinItem).
using System.Data;

namespace DM2WebDB.dmInterface
{
    public interface IdmContainerItem
    {
        DataSet InsertBulk(string containerGuid, string queryId, string userGuid, DataTable items, string bulkFilePath, bool enableSearchIndexUpdate, bool isCompliancePolicy, ref int insertedCount);

        DataTable GetResultSet(string containerGuid, int pageNum, int pageSize, string orderByClause, bool fetchEmails, bool fetchFiles);

        DataTable GetResultSet(string containerGuid, int pageNum, int pageSize, int numPages, string orderByClause, bool fetchEmails, bool fetchFiles);

        long GetRestoreBinItemCount(string containerGuid, bool fetchEmails, bool fetchFiles);

        long GetRestoreBinItemCount(string containerGuid, dmResultSet.ERestoreStatus status);

        bool deleteResultSetItemsBulk(string resultItemIds, string containerGuid);
    }
}
