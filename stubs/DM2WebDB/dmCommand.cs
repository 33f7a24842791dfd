// Stand-in for the management server's commands table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmCommand
    {
        public enum Columns
        {
            run_id,
            modified_time
        }

        // A command row: id, ownerGuid, clientType, taskId, modifiedTime, xml (the command as added, with its id set, also as each action's aid);
        // runs are commandRun rows.
        private static readonly System.Xml.Linq.XName CmdId = "cmdid";

        private static string CommandXml(Dictionary<string, string> row)
        {
            System.Xml.Linq.XElement cmd = System.Xml.Linq.XElement.Parse(WebDbStore.Str(row, "xml"));
            return new System.Xml.Linq.XElement("cmds", cmd.Attributes(), cmd.Elements(), WebDbStore.Select("commandRun", "commandId", WebDbStore.Str(row, "id")).Select(r =>
                new System.Xml.Linq.XElement("runs", new System.Xml.Linq.XElement("runid", WebDbStore.Str(r, "id")), new System.Xml.Linq.XElement("runtime", WebDbStore.Str(r, "modifiedTime"))))).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        private static string CommandList(string root, string listName, IEnumerable<Dictionary<string, string>> rows, params object[] nameValuePairs)
        {
            System.Xml.Linq.XElement list = new System.Xml.Linq.XElement(root);
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
                list.Add(new System.Xml.Linq.XElement((string)nameValuePairs[i], nameValuePairs[i + 1]));
            list.Add(rows.Select(r => System.Xml.Linq.XElement.Parse(CommandXml(r))).Select(c => new System.Xml.Linq.XElement(listName, c.Attributes(), c.Elements())));
            return CommServ.XMLHandler.Shape(list, root == "DM2CmdInfoList" ? typeof(DM2ContentIndexingMsg.DM2CmdInfoList) : typeof(DM2ContentIndexingMsg.DM2CmdViewResponse)).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        private static System.Xml.Linq.XElement IdHolder(System.Xml.Linq.XElement request)
        {
            return request.Element("basicInfo") ?? request;
        }

        /// <summary>Adds the command of the request XML, or replaces it when its basicInfo carries the id of a stored one.</summary>
        public void AddCommand(string addCmdRequest, string userGuid, ref int errorCode, ref string errorMessage, ref int commandId)
        {
            System.Xml.Linq.XElement request = System.Xml.Linq.XElement.Parse(addCmdRequest);
            System.Xml.Linq.XElement holder = IdHolder(request);
            int id;
            int.TryParse((string)holder.Attribute(CmdId) ?? (string)holder.Element(CmdId), out id);
            if (id > 0 && WebDbStore.Find("command", "id", id) == null)
            {
                errorCode = 11730;
                errorMessage = "No command " + id;
                return;
            }
            if (id <= 0)
                id = WebDbStore.NewId("command", "id");
            if (holder.Attribute(CmdId) != null)
                holder.SetAttributeValue(CmdId, id);
            else
                holder.SetElementValue(CmdId, id);
            foreach (System.Xml.Linq.XElement action in request.Elements("actions").SelectMany(a => a.Elements()))
                action.SetElementValue("aid", id); // the id GetCommands hands a client as the commandId of the action's entry
            string taskId = (string)holder.Attribute("taskId") ?? (string)holder.Element("taskId");
            WebDbStore.Upsert("command", new object[] { "id", id }, "ownerGuid", userGuid, "clientType", (string)holder.Attribute("clientType") ?? (string)holder.Element("clientType"),
                "taskId", taskId, "modifiedTime", DateTimeOffset.UtcNow.ToUnixTimeSeconds(), "xml", request.ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
            commandId = id;
            errorCode = 0;
            errorMessage = string.Empty;
        }

        /// <summary>The command as a command list XML (one cmds entry).</summary>
        public string GetCommand(int commandId, ref int runErrorCode, ref int errorCode, ref string errorMessage)
        {
            Dictionary<string, string> row = WebDbStore.Find("command", "id", commandId);
            errorCode = row == null ? 1003 : 0;
            errorMessage = row == null ? "No command " + commandId : string.Empty;
            runErrorCode = WebDbStore.Select("commandRun", "commandId", commandId).Select(r => WebDbStore.Int(r, "status")).LastOrDefault();
            return row == null ? null : CommandList("DM2CmdInfoList", "cmds", new[] { row });
        }

        public string ViewCommands(int start, int pageSize, string orderBy, ref int resultsTotal, ref int errorCode, ref string errorMessage)
        {
            List<Dictionary<string, string>> rows = WebDbStore.Select("command").OrderBy(r => WebDbStore.Int(r, "id")).ToList();
            resultsTotal = rows.Count;
            errorCode = 0;
            errorMessage = string.Empty;
            System.Xml.Linq.XElement list = new System.Xml.Linq.XElement("DM2CmdViewResponse", new System.Xml.Linq.XElement("totalCount", resultsTotal));
            foreach (Dictionary<string, string> r in rows.Skip(start).Take(pageSize > 0 ? pageSize : int.MaxValue))
            {
                System.Xml.Linq.XElement info = IdHolder(System.Xml.Linq.XElement.Parse(WebDbStore.Str(r, "xml")));
                list.Add(new System.Xml.Linq.XElement("cmdList", info.Attributes(), info.Elements(), new System.Xml.Linq.XElement("createdByGuid", WebDbStore.Str(r, "ownerGuid")),
                    new System.Xml.Linq.XElement("modifiedByGuid", WebDbStore.Str(r, "modifiedByGuid") ?? WebDbStore.Str(r, "ownerGuid"))));
            }
            return rows.Count == 0 ? null : CommServ.XMLHandler.Shape(list, typeof(DM2ContentIndexingMsg.DM2CmdViewResponse)).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        /// <summary>The commands targeting the user or its groups (ownerGuid: their ';'-joined GUIDs) for the client type modified after the time, with their runs, as a command list XML.</summary>
        public string GetUserCommands(string ownerGuid, int clientType, long modifiedTimeUnixSeconds, ref int resultsTotal, ref int errorCode, ref string errorMessage)
        {
            HashSet<string> guids = new HashSet<string>((ownerGuid ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);
            List<Dictionary<string, string>> rows = WebDbStore.Select("command").Where(r => System.Xml.Linq.XElement.Parse(WebDbStore.Str(r, "xml")).Descendants("entityId").Any(e => guids.Contains(e.Value))
                && WebDbStore.Int(r, "modifiedTime") >= modifiedTimeUnixSeconds
                && (WebDbStore.Str(r, "clientType") == null || WebDbStore.Int(r, "clientType") == clientType)).ToList();
            resultsTotal = rows.Count;
            errorCode = 0;
            errorMessage = string.Empty;
            return rows.Count == 0 ? null : CommandList("DM2CmdInfoList", "cmds", rows);
        }

        public void DeleteCommands(List<int> commandIds)
        {
            foreach (int id in commandIds)
            {
                WebDbStore.Delete("command", "id", id);
                WebDbStore.Delete("commandRun", "commandId", id);
            }
        }

        public DataTable InsertNewRun(int commandId, int jobId)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            int runId = WebDbStore.Insert("commandRun", "commandId", commandId, "jobId", jobId, "status", 0, "modifiedTime", now);
            DataTable t = WebDbStore.NewTable(Columns.run_id.ToString(), typeof(int), Columns.modified_time.ToString(), typeof(int));
            t.Rows.Add(runId, (int)now);
            return t;
        }

        public void UpdateRunStatus(int runId, int status)
        {
            WebDbStore.Update("commandRun", new object[] { "id", runId }, "status", status);
        }

        public void UpdateScheduledTaskId(int commandId, int taskId)
        {
            WebDbStore.Update("command", new object[] { "id", commandId }, "taskId", taskId);
        }
    }
}
