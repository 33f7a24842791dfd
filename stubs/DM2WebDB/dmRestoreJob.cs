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

        private static readonly string[] StatusColumns = Enum.GetNames(typeof(Columns));

        /// <summary>The jobs of the user (GUID; all when empty) started within the last hours (all when 0), optionally the jobs of the given result-set items (ids separated by ';').</summary>
        public DataTable GetStatus(string userGuid, string jobType, int jobId, int withinHours, string resultSetIds)
        {
            long since = withinHours > 0 ? DateTimeOffset.UtcNow.AddHours(-withinHours).ToUnixTimeSeconds() : 0;
            HashSet<string> resultSets = new HashSet<string>((resultSetIds ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => WebDbStore.Value("resultSetItem", dmResultSet.Columns.JobId.ToString(), dmResultSet.Columns.ID.ToString(), s.Trim()) ?? string.Empty));
            return WebDbStore.EnumTable(typeof(Columns), WebDbStore.Select("job").Select(StatusNumber).Where(j =>
                (string.IsNullOrEmpty(userGuid) || string.Equals(WebDbStore.Str(j, "userGuid"), userGuid, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(jobType) || WebDbStore.Str(j, "job_type") == jobType)
                && (jobId == 0 || WebDbStore.Int(j, "job_id") == jobId)
                && WebDbStore.Int(j, "job_start_time") >= since
                && (resultSets.Count == 0 || resultSets.Contains(WebDbStore.Str(j, "job_id")))),
                Columns.job_type, typeof(string), Columns.status, typeof(int), Columns.percent_complete, typeof(int), Columns.pending_reason, typeof(int), Columns.job_start_time, typeof(string), Columns.job_end_time, typeof(string));
        }

        /// <summary>The job with its state (stored by name, e.g. Running) as the number of EJobStatus that the job tables carry.</summary>
        private static Dictionary<string, string> StatusNumber(Dictionary<string, string> job)
        {
            Dictionary<string, string> copy = new Dictionary<string, string>(job);
            copy["status"] = NumberOf(WebDbStore.Str(job, "status")).ToString();
            return copy;
        }

        /// <summary>Fills the status columns of the table's rows from the jobs table; ids it cannot find go to notFound and keep no status. True when the table was read (JobStatus.GetjobStatus tells unknown ids by notFound).</summary>
        public bool GetStatus(DataTable jobTable, ref List<int> notFound)
        {
            notFound = notFound ?? new List<int>();
            foreach (DataRow row in jobTable.Rows)
            {
                int jobId = Convert.ToInt32(row[Columns.job_id.ToString()]);
                Dictionary<string, string> job = WebDbStore.Find("job", "job_id", jobId);
                if (job == null)
                {
                    notFound.Add(jobId);
                    continue;
                }
                foreach (string c in StatusColumns.Where(c => jobTable.Columns.Contains(c) && c != Columns.job_id.ToString()))
                    row[c] = jobTable.Columns[c].DataType == typeof(int) ? NumberOf(WebDbStore.Str(job, c))
                        : Convert.ChangeType(WebDbStore.Str(job, c), jobTable.Columns[c].DataType, System.Globalization.CultureInfo.InvariantCulture);
            }
            return true;
        }

        // A job's state is kept by name (Running, Killed, ...); a table typed int takes its number, an empty value 0.
        private static int NumberOf(string value)
        {
            int n;
            DM2ContentIndexingDataContract.EJobStatus state;
            return int.TryParse(value, out n) ? n : Enum.TryParse(value, out state) ? (int)state : 0;
        }

        /// <summary>Copies the job state into the rows of a downloads table (by RestoreJobID); rows of unknown jobs are dropped when asked.</summary>
        public void SyncJobStatus(ref DataTable downloadJobStatusTable, bool removeUnknown)
        {
            foreach (DataRow row in downloadJobStatusTable.Rows.Cast<DataRow>().ToList())
            {
                string jobId = Convert.ToString(row[dmDownload.Columns.RestoreJobID.ToString()]);
                Dictionary<string, string> job = WebDbStore.Find("job", "job_id", jobId);
                if (job == null && removeUnknown)
                    downloadJobStatusTable.Rows.Remove(row);
                else if (job != null)
                    foreach (string c in StatusColumns.Where(downloadJobStatusTable.Columns.Contains))
                        row[c] = WebDbStore.Str(job, c);
            }
        }
    }
}
