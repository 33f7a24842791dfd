// Stand-in for the management server's legal-hold jobs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmLegalHoldJobs
    {
        /// <summary>The legal-hold backup jobs (job type LegalHoldBackup) of the user, with the columns of dmRestoreJob.</summary>
        public DataTable getLegalHoldBackupJobStatus(string userName, int clientId)
        {
            return new dmRestoreJob().GetStatus(dmSecurity.getUserGuid(userName), "LegalHoldBackup", 0, 0, null);
        }

        public DataTable getLegalHoldBackupJobStatus(string userName, string domainName, object groupList, int clientId)
        {
            return getLegalHoldBackupJobStatus(userName, clientId);
        }
    }
}
