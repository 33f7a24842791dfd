// Stand-in for the management server's e-discovery tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.sea
{
    public class dbEdiscovery
    {
        /// <summary>The jobs the request asks for (its jobIds, else those of its subclient or client), newest first, as a job list response.</summary>
        public string GetRunningJobSummary(int userId, string jobListRequestXml)
        {
            System.Xml.Linq.XElement req = System.Xml.Linq.XElement.Parse(jobListRequestXml);
            HashSet<string> jobIds = new HashSet<string>(req.Descendants("jobId").Select(e => e.Value).Concat(req.Descendants().Select(e => (string)e.Attribute("jobId"))).Where(v => !string.IsNullOrEmpty(v)));
            string subclientId = CommServ.XMLHandler.First(req, "subclientId");
            string clientId = CommServ.XMLHandler.First(req, "clientId");
            int limit;
            int.TryParse(CommServ.XMLHandler.First(req, "limit"), out limit);
            IEnumerable<Dictionary<string, string>> jobs = WebDbStore.Select("job").Where(j => jobIds.Count > 0 ? jobIds.Contains(WebDbStore.Str(j, "job_id"))
                : subclientId != null && subclientId != "0" ? WebDbStore.Str(j, "subclientId") == subclientId : clientId == null || WebDbStore.Str(j, "clientId") == clientId)
                .OrderByDescending(j => WebDbStore.Int(j, "job_id")).Take(limit > 0 ? limit : int.MaxValue);
            System.Xml.Linq.XElement resp = new System.Xml.Linq.XElement("JobListResponse");
            foreach (Dictionary<string, string> j in jobs)
                resp.Add(new System.Xml.Linq.XElement("jobs", CommServ.XMLHandler.Reply("jobSummary", "jobId", WebDbStore.Str(j, "job_id"), "status", WebDbStore.Str(j, "status"),
                    "jobStartTime", WebDbStore.Str(j, "job_start_time"), "jobEndTime", WebDbStore.Str(j, "job_end_time"), "pendingReason", WebDbStore.Str(j, "pending_reason") ?? string.Empty,
                    "totalNumOfFiles", WebDbStore.Int(j, "totalNumOfFiles"), "totalFailedFiles", WebDbStore.Int(j, "totalFailedFiles"))));
            return resp.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }
    }
}
