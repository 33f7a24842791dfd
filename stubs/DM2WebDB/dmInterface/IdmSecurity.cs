// Stand-in for the management server's security interface (implemented by dmSecurity).
using System.Collections.Generic;
using System.Data;

namespace DM2WebDB.dmInterface
{
    public interface IdmSecurity
    {
        DataTable GetSuggestion(string name, int offset, int pageSize);

        DataRow[] GetProvider(string domainName);

        DM2ContentIndexingDataContract.UserInfo GetMasterUserCredentialForBrowse();

        DataTable getBrowseClientsContents(string userId, long fromTime, long toTime, int clientId, int serviceType, string mailboxOrNfsName, int needFiltering);

        DM2ContentIndexingMsg.GetBrowseIndexingPathResp getBrowseIndexingPath(DM2ContentIndexingMsg.GetBrowseIndexingPathReq request);
    }
}
