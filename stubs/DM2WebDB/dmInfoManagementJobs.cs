// Stand-in for the management server's information-management jobs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmInfoManagementJobs
    {
        /// <summary>The user's information-management jobs (job type InfoManagement), with the columns of dmRestoreJob.</summary>
        public DataTable GetInfoManagementJobStatus(string userGuid)
        {
            return new dmRestoreJob().GetStatus(userGuid, "InfoManagement", 0, 0, null);
        }
    }
}
