// Stand-in for the management server's XML interface: requests by message id, answered from the stand-in's tables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace DM2WebDB.CommServ
{
    public class XMLHandler
    {
        /// <summary>
        /// Records the request; a task request (root *CreateTaskReq) gets the next task id and a job with the next
        /// job id in state Running (or runs as the existing job its server options name); a task modify request replaces the task; a task-detail request (of a task
        /// or of a job) answers that task as submitted; a Set request is stored (for a client that exists) and a Get
        /// request reads the stored ones back; a request of no other kind here is an error naming it. The reply goes back
        /// in xmlRequest (the instance properties also in xmlResponse, where their caller reads them), else xmlResponse is the error text (or empty); returns 0, or the error code (1 for XML that does
        /// not parse, which is left in xmlRequest).
        /// </summary>
        public static int HandleXMLReq(uint userId, uint localeId, uint messageId, ref string xmlRequest, ref string xmlResponse)
        {
            XElement request;
            try
            {
                request = XElement.Parse(xmlRequest ?? string.Empty);
            }
            catch (System.Xml.XmlException e)
            {
                xmlResponse = e.Message;
                return 1;
            }
            string root = request.Name.LocalName;
            WebDbStore.Insert("xmlRequest", "userId", userId, "messageId", messageId, "root", root, "xml", xmlRequest);
            XElement reply;
            if (root.EndsWith("CreateTaskReq", StringComparison.Ordinal))
                reply = SubmitTask(userId, request);
            else if (root.EndsWith("ModifyTaskReq", StringComparison.Ordinal))
            {
                if (WebDbStore.Update("task", new object[] { "taskId", First(request, "taskId") }, "xml", request.ToString(SaveOptions.DisableFormatting)) == 0)
                    return Error("GenericResponse", "No task " + First(request, "taskId"), ref xmlRequest, ref xmlResponse);
                reply = Reply("CreateTaskResp", "taskId", First(request, "taskId"));
            }
            else if (root == "CreateUserRequest")
                reply = CreateUsers(request);
            else if (root == "UpdateUserGroupPropertiesRequest")
                reply = AddUsersToGroups(request);
            else if (root.EndsWith("TaskOperationReq", StringComparison.Ordinal))
            {
                string missing = OperateTasks(request);
                if (missing.Length > 0)
                    return Error("GenericResponse", "No task " + missing, ref xmlRequest, ref xmlResponse);
                reply = Reply("GenericResp", "errorCode", 0, "errorMessage", string.Empty);
            }
            else if (root.EndsWith("ByJobReq", StringComparison.Ordinal) || root == "GetTaskDetailReq")
                reply = TaskDetail(request);
            else if (root == "JobListRequest")
                reply = Shape(new XElement("JobListResponse", Values(request, "jobId").Select(id => WebDbStore.Find("job", "job_id", id)).Where(j => j != null)
                    .Select(j => new XElement("jobs", new XElement("jobSummary", new XElement("status", WebDbStore.Str(j, "status")))))));
            else if (root == "GetInstancePropertiesRequest")
                reply = Instances(request);
            else if (root == "UpdateSubClientPropertiesRequest" && WebDbStore.Find("subclient", "id", First(request, "subclientId")) is Dictionary<string, string> subclient)
                reply = SetContent(subclient, request);
            else if (root == "SendEmailReq")
                reply = XElement.Parse(WebDbStore.ToXml(DM2WebLib.cvSMTPEmailTemplateMgr.WriteMail(First(request, "fromEmail"), new[] { First(request, "toEmail") }, First(request, "subject"),
                    (int)userId, (int)localeId, First(request, "body"))));
            else if (root == "PerformMultiCellJobOpReq")
                reply = JobOperation(request);
            else if (root == "UpdateSecurityAssociationRequest")
                reply = Associate(request);
            else if (Subject(root, "Set") != null && (First(request, "clientId") == null || WebDbStore.Find("client", "id", First(request, "clientId")) != null))
                reply = Store(request, Subject(root, "Set"));
            else if (Subject(root, "Get") != null && MessageType(root.Replace("Request", "Response")) != null)
                reply = ReadBack(request, Subject(root, "Get"), root.Replace("Request", "Response"));
            else if (Subject(root, "Set") != null)
                return Error(MessageType(root.Replace("Request", "Response")) != null ? root.Replace("Request", "Response") : "GenericResponse", "No client " + First(request, "clientId"), ref xmlRequest, ref xmlResponse);
            else
                return Error("GenericResponse", root == "UpdateSubClientPropertiesRequest" ? "No subclient " + First(request, "subclientId") : "Unknown request " + root, ref xmlRequest, ref xmlResponse);
            xmlRequest = reply.ToString(SaveOptions.DisableFormatting);
            xmlResponse = root == "GetInstancePropertiesRequest" ? xmlRequest : string.Empty;
            return 0;
        }

        /// <summary>The error reply (of that root: its response with error code 2 and the text) in xmlRequest, the text in xmlResponse; returns 2.</summary>
        private static int Error(string root, string message, ref string xmlRequest, ref string xmlResponse)
        {
            xmlRequest = Shape(new XElement(root, new XElement("response", new XElement("errorCode", 2), new XElement("errorString", message)))).ToString(SaveOptions.DisableFormatting);
            xmlResponse = message;
            return 2;
        }

        /// <summary>The values of the request's fields of that name (a list field's items).</summary>
        private static IEnumerable<string> Values(XElement request, string name)
        {
            return request.Descendants(name).SelectMany(e => e.HasElements ? e.Elements() : new[] { e }).Select(e => e.Value);
        }

        /// <summary>The request's instances (instance rows): type, client and proxy servers (proxyClientIds).</summary>
        private static XElement Instances(XElement request)
        {
            return Shape(new XElement("GetInstancePropertiesResponse", Values(request, "instanceId").Select(id => WebDbStore.Find("instance", "id", id)).Where(i => i != null)
                .Select(i => new XElement("instanceProperties", new XElement("instance", new XElement("instanceId", WebDbStore.Str(i, "id")), new XElement("clientId", WebDbStore.Str(i, "clientId"))),
                    new XElement("cloudAppsInstance", new XElement("instanceType", WebDbStore.Int(i, "instanceType")),
                        new XElement("generalCloudProperties", WebDbStore.List(i, "proxyClientIds").Select(c => new XElement("proxyServers", new XElement("clientId", c)))))))));
        }

        /// <summary>The subclient's content becomes the request's content paths (added to it unless the operation resets or overwrites it).</summary>
        private static XElement SetContent(Dictionary<string, string> subclient, XElement request)
        {
            string operation = (First(request, "contentOperationType") ?? string.Empty).ToUpperInvariant();
            List<string> paths = request.Descendants("content").Select(c => First(c, "path") ?? First(c, "ContentPath")).Where(p => p != null).ToList();
            WebDbStore.Update("subclient", new object[] { "id", WebDbStore.Str(subclient, "id") }, "content",
                string.Join(";", (operation.Contains("RESET") || operation.Contains("OVERWRITE") ? new List<string>() : WebDbStore.List(subclient, "content")).Concat(paths)));
            return Reply("GenericResp", "errorCode", 0, "errorMessage", string.Empty);
        }

        private static XElement SubmitTask(uint userId, XElement request)
        {
            int taskId = WebDbStore.NewId("task", "taskId");
            WebDbStore.Insert("task", "taskId", taskId, "userId", userId, "xml", request.ToString(SaveOptions.DisableFormatting));
            XElement serverOptions = request.Descendants().FirstOrDefault(e => e.Name.LocalName == "serverOptions");
            int jobId;
            if (serverOptions == null || !int.TryParse(First(serverOptions, "jobId"), out jobId) || WebDbStore.Find("job", "job_id", jobId) == null)
                jobId = dmJob.SubmitJob((int)userId, taskId, request.Descendants().Select(e => (string)e.Attribute("taskType") ?? (string)e.Attribute("operationType")).FirstOrDefault(t => t != null) ?? request.Name.LocalName);
            WebDbStore.Update("job", new object[] { "job_id", jobId }, "taskId", taskId, "clientId", First(request, "clientId"), "subclientId", First(request, "subclientId"), "datasourceId", First(request, "dataSourceId"));
            return Reply("CreateTaskResp", "taskId", taskId, "jobIds", jobId);
        }

        /// <summary>Adds each user of the request with the next user id (a name already taken is refused); a response per user.</summary>
        private static XElement CreateUsers(XElement request)
        {
            AppMsg.CreateUserResponse response = new AppMsg.CreateUserResponse { response = new List<AppMsg.GenericEntityResponse>() };
            foreach (XElement user in request.Elements("users").SelectMany(u => u.Name == "users" && u.Element("UserInfo") != null ? u.Elements("UserInfo") : new[] { u }))
            {
                string name = First(user, "userName");
                bool taken = string.IsNullOrEmpty(name) || WebDbStore.Find("user", "userName", name) != null;
                int userId = taken ? 0 : WebDbStore.NewId("user", "userId");
                if (!taken)
                    WebDbStore.Insert("user", "userId", userId, "userName", name, "userGuid", First(user, "userGUID") ?? Guid.NewGuid().ToString().ToUpperInvariant(), "email", First(user, "email"), "groupIds", string.Empty, "providerId", 0);
                response.response.Add(new AppMsg.GenericEntityResponse { errorCode = taken ? 2 : 0, errorString = taken ? "User " + name + " exists" : string.Empty, entity = new CvEntitiesMsg.GenericEntity { userId = userId, userName = name } });
            }
            return XElement.Parse(WebDbStore.ToXml(response));
        }

        /// <summary>Adds the users of each group of the request to the group (an unknown group or user is refused); a response per group.</summary>
        private static XElement AddUsersToGroups(XElement request)
        {
            AppMsg.UpdateUserGroupPropertiesResponse response = new AppMsg.UpdateUserGroupPropertiesResponse { response = new List<AppMsg.GenericEntityResponse>() };
            foreach (XElement group in request.Descendants("GroupInfo"))
            {
                string groupId = First(group.Element("userGroupEntity") ?? group, "userGroupId");
                List<string> userIds = group.Descendants("userId").Select(u => u.Value).ToList();
                bool known = WebDbStore.Find("group", "groupId", groupId) != null && userIds.All(u => WebDbStore.Find("user", "userId", u) != null);
                foreach (string userId in known ? userIds : new List<string>())
                {
                    List<string> groups = WebDbStore.List(WebDbStore.Find("user", "userId", userId), "groupIds");
                    if (!groups.Contains(groupId))
                        WebDbStore.Update("user", new object[] { "userId", userId }, "groupIds", string.Join(";", groups.Concat(new[] { groupId })));
                }
                response.response.Add(new AppMsg.GenericEntityResponse { errorCode = known ? 0 : 2, errorString = known ? string.Empty : "No such group or user" });
            }
            return XElement.Parse(WebDbStore.ToXml(response));
        }

        /// <summary>Deletes, disables or enables the request's tasks (its taskEntities' taskId); answers the ids of those that do not exist (empty when all do).</summary>
        private static string OperateTasks(XElement request)
        {
            string op = First(request, "opType") ?? string.Empty;
            List<string> missing = new List<string>();
            foreach (string taskId in request.Descendants("taskId").Select(e => e.Value).Distinct())
            {
                if ((op.EndsWith("DELETE", StringComparison.Ordinal) ? WebDbStore.Delete("task", "taskId", taskId)
                    : WebDbStore.Update("task", new object[] { "taskId", taskId }, "disabled", op.EndsWith("DISABLE", StringComparison.Ordinal) ? 1 : 0)) == 0)
                    missing.Add(taskId);
            }
            return string.Join(", ", missing);
        }

        private static XElement TaskDetail(XElement request)
        {
            string jobId = (string)request.Attribute("jobId") ?? (string)request.Element("jobId");
            string taskXml = WebDbStore.Value("task", "xml", "taskId", jobId == null ? First(request, "taskId") : WebDbStore.Value("job", "taskId", "job_id", jobId));
            if (taskXml == null)
                return Reply("GenericResp", "errorCode", 2, "errorMessage", jobId == null ? "No task " + First(request, "taskId") : "No job " + jobId);
            XElement task = XElement.Parse(taskXml);
            return Shape(new XElement("GetTaskDetailResp", task.Elements()));
        }

        /// <summary>Stops (Killed) or resumes (Running) the request's jobs; an unknown job is an error of the reply.</summary>
        private static XElement JobOperation(XElement request)
        {
            string status = First(request, "operationType") == "RESUME" ? "Running" : "Killed";
            foreach (string jobId in request.Descendants("jobId").Select(e => e.Value))
                if (WebDbStore.Update("job", new object[] { "job_id", jobId }, "status", status, "job_end_time", status == "Killed" ? DateTimeOffset.UtcNow.ToUnixTimeSeconds() : 0) == 0)
                    return Reply("PerformMultiCellJobOpResp", "error", new object[] { new XElement("errorCode", 2), new XElement("errLogMessage", "No job " + jobId) });
            return Reply("PerformMultiCellJobOpResp");
        }

        /// <summary>Grants (add; replace clears first) or takes back (remove) the users' (by id, else by name) and groups' permissions and role on each entity
        /// (association rows; an extended-class entity stands under its class).</summary>
        private static XElement Associate(XElement request)
        {
            AppMsg.UpdateSecurityAssociationRequest req = (AppMsg.UpdateSecurityAssociationRequest)new XmlSerializer(typeof(AppMsg.UpdateSecurityAssociationRequest)).Deserialize(request.CreateReader());
            string operation = (req.securityAssociations?.associationsOperationType ?? AppMsg.ListOperationType.eAssociationAdd).ToString().ToUpperInvariant();
            AppMsg.GenericResponse response = new AppMsg.GenericResponse { response = new List<AppMsg.GenericEntityResponse>() };
            foreach (CvEntitiesMsg.GenericEntity who in (req.securityAssociations?.associations ?? new List<AppMsg.SecurityAssociationForEntity>())
                .SelectMany(a => a.userOrGroup ?? new List<CvEntitiesMsg.GenericEntity>()).Where(w => w.userId <= 0 && !string.IsNullOrEmpty(w.userName)))
                who.userId = dmSecurity.getUserIdFromUserName(who.userName);
            foreach (CvEntitiesMsg.GenericEntity entity in req.entityAssociated?.entity ?? new List<CvEntitiesMsg.GenericEntity>())
            {
                int type = entity._type_ != 0 && entity._type_ != CvEntitiesMsg.EntityType.ENTITY_EXTENDED_CLASS ? (int)entity._type_ : (int)entity.entityType,
                    id = entity.seaDataSourceId > 0 ? entity.seaDataSourceId : entity.clientId > 0 ? entity.clientId
                    : entity.reviewSetId > 0 ? entity.reviewSetId : entity.entityId;
                if (operation.Contains("REPLACE"))
                    WebDbStore.Delete("association", "entityType", type, "entityId", id);
                foreach (AppMsg.SecurityAssociationForEntity a in req.securityAssociations?.associations ?? new List<AppMsg.SecurityAssociationForEntity>())
                    foreach (CvEntitiesMsg.GenericEntity who in a.userOrGroup ?? new List<CvEntitiesMsg.GenericEntity>())
                        if (operation.Contains("REMOVE") || operation.Contains("DELETE"))
                            WebDbStore.Delete("association", "entityType", type, "entityId", id, who.userId > 0 ? "userId" : "groupId", who.userId > 0 ? who.userId : who.groupId > 0 ? who.groupId : who.userGroupId);
                        else
                        {
                            WebDbStore.Delete("association", "entityType", type, "entityId", id, who.userId > 0 ? "userId" : "groupId", who.userId > 0 ? who.userId : who.groupId > 0 ? who.groupId : who.userGroupId);
                            WebDbStore.Insert("association", "entityType", type, "entityId", id, "userId", who.userId, "groupId", who.groupId > 0 ? who.groupId : who.userGroupId, "roleId", a.properties?.role?.roleId ?? 0, "permissions", string.Join(";",
                                (a.properties?.permissions ?? new List<CvEntitiesMsg.PermissionEntity>()).Select(p => (long)p.permissionId)
                                .Concat((a.properties?.categoryPermission?.categoriesPermissionList ?? new List<CvEntitiesMsg.GenericEntity>()).Select(p => (long)p.permissionId))));
                        }
                response.response.Add(new AppMsg.GenericEntityResponse { entity = entity });
            }
            return XElement.Parse(WebDbStore.ToXml(response));
        }

        /// <summary>What a Set/Get request is about ("SetXPropertiesRequest" -> "XProperties"), or null.</summary>
        private static string Subject(string root, string verb)
        {
            string name = root.Substring(root.IndexOf('_') + 1);
            return name.StartsWith(verb, StringComparison.Ordinal) && name.EndsWith("Request", StringComparison.Ordinal) ? name.Substring(verb.Length, name.Length - verb.Length - 7) : null;
        }

        private static XElement Store(XElement request, string subject)
        {
            string key = First(request, "clientId") ?? First(request, "id");
            string before = WebDbStore.Value("setRequest", "xml", "subject", subject, "key", key);
            if (before != null)
                request = Merge(XElement.Parse(before), request);
            WebDbStore.Delete("setRequest", "subject", subject, "key", key);
            WebDbStore.Insert("setRequest", "subject", subject, "key", key, "root", request.Name.LocalName, "xml", request.ToString(SaveOptions.DisableFormatting));
            return Reply("GenericResp", "errorCode", 0, "errorMessage", string.Empty);
        }

        /// <summary>The stored set request with the fields the new one gives replaced (a field that is no list recursively; a list added to or removed from as its operation type says; empty or 0 keeps the stored value).</summary>
        private static XElement Merge(XElement stored, XElement update)
        {
            foreach (XElement field in update.Elements())
            {
                XElement old = stored.Element(field.Name);
                bool single = field.HasElements && !field.Elements().Any(e => char.IsUpper(e.Name.LocalName[0]) || e.Name.LocalName == "string" || e.Name.LocalName == "int");
                if (old != null && (field.IsEmpty || (!field.HasElements && field.Value == "0")))
                    continue;
                string listOperation = (string)update.Element(field.Name.LocalName + "OperationType") ?? string.Empty;
                if (old != null && single && old.HasElements)
                    Merge(old, field);
                else if (old != null && !single && field.HasElements && (listOperation.ToUpperInvariant().Contains("ADD") || listOperation.ToUpperInvariant().Contains("MERGE")))
                    old.Add(field.Elements().Where(item => !old.Elements().Any(o => ItemKey(o) == ItemKey(item))).ToList());
                else if (old != null && !single && listOperation.ToUpperInvariant().Contains("REMOVE"))
                    old.Elements().Where(o => field.Elements().Any(item => ItemKey(o) == ItemKey(item))).Remove();
                else if (old != null)
                    old.ReplaceWith(field);
                else
                    stored.Add(field);
            }
            return stored;
        }

        /// <summary>What names a list item: its first id field that is set, else its whole XML.</summary>
        private static string ItemKey(XElement item)
        {
            return item.Elements().Where(e => !e.HasElements && e.Name.LocalName.EndsWith("Id", StringComparison.Ordinal) && e.Value != "0" && e.Value != string.Empty)
                .Select(e => e.Name.LocalName + "=" + e.Value).FirstOrDefault() ?? item.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>The response message whose list fields hold the same-named fields of the stored Set requests (of the entity the Get names, or all).</summary>
        private static XElement ReadBack(XElement request, string subject, string responseRoot)
        {
            string key = First(request, "clientId");
            Type responseType = MessageType(responseRoot);
            object response = responseType == null ? null : Activator.CreateInstance(responseType);
            foreach (Dictionary<string, string> stored in WebDbStore.Select("setRequest", "subject", subject).Where(r => key == null || key == "0" || WebDbStore.Str(r, "key") == key))
            {
                Type setType = MessageType(WebDbStore.Str(stored, "root"));
                object set = setType == null || response == null ? null : new XmlSerializer(setType).Deserialize(new System.IO.StringReader(WebDbStore.Str(stored, "xml")));
                foreach (FieldInfo list in set == null ? new FieldInfo[0] : responseType.GetFields().Where(f => typeof(System.Collections.IList).IsAssignableFrom(f.FieldType)))
                {
                    FieldInfo from = setType.GetField(list.Name);
                    if (from == null || from.GetValue(set) == null)
                        continue;
                    if (list.GetValue(response) == null)
                        list.SetValue(response, Activator.CreateInstance(list.FieldType));
                    ((System.Collections.IList)list.GetValue(response)).Add(from.GetValue(set));
                }
            }
            return response == null ? Reply("GenericResp", "errorCode", 2, "errorMessage", "No message " + responseRoot) : XElement.Parse(WebDbStore.ToXml(response));
        }

        /// <summary>The message class whose XML root (or name) is the given one.</summary>
        internal static Type MessageType(string root)
        {
            return messageTypes.GetOrAdd(root, name => typeof(XMLHandler).Assembly.GetTypes().FirstOrDefault(t => t.IsClass && t.GetCustomAttribute<XmlRootAttribute>()?.ElementName == name)
                ?? typeof(XMLHandler).Assembly.GetTypes().FirstOrDefault(t => t.IsClass && t.IsPublic && t.Name == name));
        }

        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Type> messageTypes = new System.Collections.Concurrent.ConcurrentDictionary<string, Type>();

        /// <summary>The first value of an attribute or element of that name in the XML, or null.</summary>
        internal static string First(XElement xml, string name)
        {
            return xml.DescendantsAndSelf().Select(e => (string)e.Attribute(name) ?? (e.Name.LocalName == name && !e.HasElements ? e.Value : null)).FirstOrDefault(v => !string.IsNullOrEmpty(v));
        }

        /// <summary>A reply message of the given root with the given simple fields, in the XML its class serializes to.</summary>
        internal static XElement Reply(string root, params object[] nameValuePairs)
        {
            XElement reply = new XElement(root);
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
                reply.Add(new XElement((string)nameValuePairs[i], nameValuePairs[i + 1]));
            return Shape(reply);
        }

        /// <summary>
        /// Reads XML whose fields are child elements (or attributes) named after the fields, list items as repeated elements
        /// (or inside one wrapper), into the message class of its root, and answers that message serialized; XML of no known message stays as it is.
        /// </summary>
        internal static XElement Shape(XElement xml, Type type = null)
        {
            type = type ?? MessageType(xml.Name.LocalName);
            return type == null ? xml : XElement.Parse(WebDbStore.ToXml(Build(type, xml)));
        }

        private static object Build(Type type, XElement xml)
        {
            if (IsSimple(type))
                return Parse(type, xml.Value);
            object message = Activator.CreateInstance(type);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type listOf = field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>) ? field.FieldType.GetGenericArguments()[0] : null;
                List<XElement> children = xml.Elements(field.Name).ToList();
                if (listOf != null && children.Count > 0)
                {
                    System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(field.FieldType);
                    bool wrapped = children.Count == 1 && children[0].HasElements && children[0].Elements().All(e => e.Name.LocalName == listOf.Name || IsSimple(listOf));
                    foreach (XElement item in wrapped ? children[0].Elements() : children)
                        list.Add(Build(listOf, item));
                    field.SetValue(message, list);
                }
                else if (listOf == null && IsSimple(field.FieldType))
                {
                    string value = (string)xml.Attribute(field.Name) ?? children.Select(c => c.Value).FirstOrDefault();
                    if (value != null)
                        field.SetValue(message, Parse(field.FieldType, value));
                }
                else if (listOf == null && children.Count > 0 && field.FieldType.GetConstructor(Type.EmptyTypes) != null)
                    field.SetValue(message, Build(field.FieldType, children[0]));
            }
            return message;
        }

        private static bool IsSimple(Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
        }

        private static object Parse(Type type, string value)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(string))
                return value;
            if (t.IsEnum)
                return Enum.IsDefined(t, value) || value.Any(char.IsLetter) ? Enum.Parse(t, value, true) : Enum.ToObject(t, long.Parse(value));
            if (t == typeof(bool))
                return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
            return Convert.ChangeType(value, t, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
