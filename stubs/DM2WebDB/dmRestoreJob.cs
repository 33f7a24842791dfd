// Stand-in for the management server's restore-jobs table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmRestoreJob
    {
        public enum Columns
        {
            job_id,
            job_type,
            dest_client_name,
            percent_complete,
            pending_reason,
            job_start_time,
            job_end_time,
            status
        }
    }
}
