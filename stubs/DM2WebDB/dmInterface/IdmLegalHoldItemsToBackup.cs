// Stand-in for the management server's legal-hold items interface (implemented by dmLegalHoldItemsToBackup).
using System.Data;

namespace DM2WebDB.dmInterface
{
    public interface IdmLegalHoldItemsToBackup
    {
        int GetLegalHoldItemsCount(string legalHoldId, string backupStatus, bool includeEmails, bool includeFiles);

        long GetLegalHoldItemsSize(string legalHoldId, string backupStatus, bool includeEmails = true, bool includeFiles = true);

        DataTable GetLegalHoldItemsList(string legalHoldId, int startIndex, int batchLimit, string orderBy, string backupStatus, bool includeEmails, bool includeFiles);

        DataTable MoveFailedLegalHoldItems(string legalHoldId, string reviewSetGuid, string userGuid);

        bool PruneLegalHoldItemsToBackup(string legalHoldId, int jobId);
    }
}
