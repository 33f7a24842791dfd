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

        // E-discovery tasks are ediscoveryTask rows: taskId, name (summary), ownerId, xml (the task as saved, with its id).
        private static void SetValue(System.Xml.Linq.XElement holder, string name, object value)
        {
            if (holder.Element(name) != null || holder.Attribute(name) == null)
                holder.SetElementValue(name, value);
            if (holder.Attribute(name) != null)
                holder.SetAttributeValue(name, value);
        }

        /// <summary>The stored tasks (all, or the one with that id, or the owner's) as a commcell profile response.</summary>
        internal static string ProfileTasks(int taskId, int ownerId)
        {
            System.Xml.Linq.XElement resp = new System.Xml.Linq.XElement("CommcellProfileResp", CommServ.XMLHandler.Reply("msg", "errorCode", 0));
            foreach (Dictionary<string, string> t in WebDbStore.Select("ediscoveryTask").Where(t => taskId > 0 ? WebDbStore.Int(t, "taskId") == taskId : ownerId <= 0 || WebDbStore.Int(t, "ownerId") == ownerId))
                resp.Add(System.Xml.Linq.XElement.Parse(WebDbStore.Str(t, "xml")));
            return resp.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        /// <summary>Saves the request's tasks: a task without an id gets the next task id; returns them as a commcell profile response.</summary>
        public string SaveRequestManagerTask(string requestXml)
        {
            System.Xml.Linq.XElement req = System.Xml.Linq.XElement.Parse(requestXml);
            List<int> ids = new List<int>();
            foreach (System.Xml.Linq.XElement task in req.Elements("tasks"))
            {
                System.Xml.Linq.XElement info = task.Element("taskInfo") ?? task;
                int id;
                int.TryParse(CommServ.XMLHandler.First(info, "taskId"), out id);
                if (id <= 0)
                    id = WebDbStore.NewId("ediscoveryTask", "taskId");
                SetValue(info, "taskId", id);
                WebDbStore.Upsert("ediscoveryTask", new object[] { "taskId", id }, "name", CommServ.XMLHandler.First(info, "summary"), "ownerId", CommServ.XMLHandler.First(info, "userId"),
                    "xml", task.ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
                ids.Add(id);
            }
            System.Xml.Linq.XElement resp = new System.Xml.Linq.XElement("CommcellProfileResp", CommServ.XMLHandler.Reply("msg", "errorCode", 0));
            resp.Add(ids.Select(id => System.Xml.Linq.XElement.Parse(WebDbStore.Value("ediscoveryTask", "xml", "taskId", id))));
            return resp.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        /// <summary>Replaces the stored tasks the request carries (by task id).</summary>
        public void UpdateEDiscoveryTask(string requestXml)
        {
            SaveRequestManagerTask(requestXml);
        }

        public int GetLatestJobIdForDatasource(int datasourceId)
        {
            return WebDbStore.Select("job", "datasourceId", datasourceId).Select(j => WebDbStore.Int(j, "job_id")).DefaultIfEmpty(0).Max();
        }

        /// <summary>A backup set of the datasource's subclients that has no job yet, or 0.</summary>
        public int getBakupSetIdWithNoJobs(int datasourceId)
        {
            return new dbDatasourceHandler().GetDatasourceProperty(datasourceId, new List<string> { "subclientid" }).Values.Select(int.Parse)
                .Where(sc => WebDbStore.Find("job", "subclientId", sc) == null).Select(sc => WebDbStore.IntValue("subclient", "backupSetId", "id", sc)).FirstOrDefault();
        }

        public int getMailBoxCount(int datasourceId, int subclientId, int crawlType)
        {
            return WebDbStore.Select("mailbox", "subclientId", subclientId).Count;
        }

        public string GetClientJobResultDir(int clientId, int appIdMask)
        {
            return WebDbStore.Value("client", "jobResultDirectory", "id", clientId);
        }

        /// <summary>Keeps the project properties of the request (read back by the get-properties request of the XML interface); returns the reply.</summary>
        public string SetEDiscoveryClientProperties(string requestXml)
        {
            string reply = string.Empty;
            CommServ.XMLHandler.HandleXMLReq(0, 0, 0, ref requestXml, ref reply);
            return reply;
        }
    }
}
