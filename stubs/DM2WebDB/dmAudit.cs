// Stand-in for the management server's audit trail.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmAudit
    {
        public enum Col_GetAuditResponse
        {
            itemKey,
            resultSetId,
            timeServer,
            paramValue,
            paramId,
            userGuid,
            userName,
            serverGuid
        }

        // Audit records are audit rows: the request XML with its operation's entity and time.
        public string Insert(string auditOperationRequest)
        {
            return InsertEDiscovery(auditOperationRequest, 0, 0);
        }

        /// <summary>Stores the audit record; returns "0" (success) or the reason it was refused.</summary>
        public string InsertEDiscovery(string auditOperationRequest, int entityType, int entityId)
        {
            System.Xml.Linq.XElement op;
            try
            {
                op = System.Xml.Linq.XElement.Parse(auditOperationRequest);
            }
            catch (System.Xml.XmlException e)
            {
                return e.Message;
            }
            WebDbStore.Insert("audit", "entityType", entityType, "entityId", entityId, "userId", (string)op.Attribute("userId") ?? (string)op.Element("userId"),
                "operation", (string)op.Attribute("operationType") ?? (string)op.Element("operationType"), "time", DateTimeOffset.UtcNow.ToUnixTimeSeconds(), "xml", auditOperationRequest);
            return "0";
        }

        /// <summary>Stores an item event (itemKey, resultSetId, userGuid, userName, paramId, paramValue, serverGuid as attributes or elements of the root); returns "0".</summary>
        public string InsertItemEvent(string eventOperXml)
        {
            System.Xml.Linq.XElement e = System.Xml.Linq.XElement.Parse(eventOperXml);
            List<object> pairs = new List<object> { "timeServer", DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
            foreach (string c in Enum.GetNames(typeof(Col_GetAuditResponse)).Where(c => c != "timeServer"))
                pairs.AddRange(new object[] { c, (string)e.Attribute(c) ?? (string)e.Descendants(c).FirstOrDefault() });
            WebDbStore.Insert("itemAudit", pairs.ToArray());
            return "0";
        }

        /// <summary>The item events of the item key the request names.</summary>
        public DataTable GetAuditValue(string request)
        {
            System.Xml.Linq.XElement e = System.Xml.Linq.XElement.Parse(request);
            string itemKey = (string)e.Attribute("itemKey") ?? (string)e.Descendants("itemKey").FirstOrDefault();
            return WebDbStore.EnumTable(typeof(Col_GetAuditResponse), WebDbStore.Select("itemAudit", "itemKey", itemKey), Col_GetAuditResponse.itemKey, typeof(long), Col_GetAuditResponse.resultSetId, typeof(string), Col_GetAuditResponse.paramId, typeof(int), Col_GetAuditResponse.timeServer, typeof(DateTime));
        }

        /// <summary>The entity's audits: per audit (opId) a header row (paramId 0) with the operation's message, then a row per
        /// message line; a message is its id and arguments, as the message catalogue is not here.</summary>
        public DataTable GetAudit(int playbackLevel, int entityType, int entityId)
        {
            DataTable t = WebDbStore.NewTable("opId", typeof(int), "paramId", typeof(int), "messageText", typeof(string), "auditLevel", typeof(int), "timeServer", typeof(int), "userId", typeof(int));
            foreach (Dictionary<string, string> a in WebDbStore.Select("audit", "entityType", entityType, "entityId", entityId))
            {
                DM2ContentIndexingMsg.DM2AuditOperation op = new DM2ContentIndexingMsg.DM2AuditOperation();
                DbHelper.CopyFrom(WebDbStore.Str(a, "xml"), op);
                t.Rows.Add(WebDbStore.Int(a, "id"), 0, "[" + op.operationMsgId + "]", WebDbStore.Int(a, "auditLevel"), WebDbStore.Int(a, "time"), op.userId);
                for (int i = 0; op.paramList != null && i < op.paramList.Count; i++)
                    t.Rows.Add(WebDbStore.Int(a, "id"), i + 1, ("[" + op.paramList[i].paramMsgId + "] " + string.Join(" ", op.paramList[i].paramDatas ?? new List<string>())).Trim(), 0, 0, op.userId);
            }
            return t;
        }

        public bool skipAuditLoginAndLogout(int userId)
        {
            return new dmGlobalParam().GetGlobalParamAsBoolean("SkipAuditLoginAndLogout", false);
        }
    }
}
