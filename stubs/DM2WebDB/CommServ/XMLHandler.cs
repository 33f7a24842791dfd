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
        /// job id in state Running; a task-detail request for a job answers that job's task as submitted; any
        /// other request is stored and acknowledged. The reply goes back in both strings; returns 0, or 1 for XML
        /// that does not parse.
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
            else if (root.EndsWith("ByJobReq", StringComparison.Ordinal))
                reply = TaskOfJob(request);
            else if (Subject(root, "Set") != null)
                reply = Store(request, Subject(root, "Set"));
            else if (Subject(root, "Get") != null && WebDbStore.Find("setRequest", "subject", Subject(root, "Get")) != null)
                reply = ReadBack(request, Subject(root, "Get"), root.Replace("Request", "Response"));
            else
                reply = Reply("GenericResp", "errorCode", 0, "errorMessage", string.Empty);
            xmlRequest = xmlResponse = reply.ToString(SaveOptions.DisableFormatting);
            return 0;
        }

        private static XElement SubmitTask(uint userId, XElement request)
        {
            int taskId = WebDbStore.NewId("task", "taskId");
            WebDbStore.Insert("task", "taskId", taskId, "userId", userId, "xml", request.ToString(SaveOptions.DisableFormatting));
            int jobId = dmJob.SubmitJob((int)userId, taskId, request.Descendants().Select(e => (string)e.Attribute("taskType") ?? (string)e.Attribute("operationType")).FirstOrDefault(t => t != null) ?? request.Name.LocalName);
            WebDbStore.Update("job", new object[] { "job_id", jobId }, "clientId", First(request, "clientId"), "subclientId", First(request, "subclientId"));
            return Reply("CreateTaskResp", "taskId", taskId, "jobIds", jobId);
        }

        private static XElement TaskOfJob(XElement request)
        {
            string jobId = (string)request.Attribute("jobId") ?? (string)request.Element("jobId");
            string taskXml = WebDbStore.Value("task", "xml", "taskId", WebDbStore.Value("job", "taskId", "job_id", jobId));
            if (taskXml == null)
                return Reply("GenericResp", "errorCode", 2, "errorMessage", "No job " + jobId);
            XElement task = XElement.Parse(taskXml);
            return new XElement("GetTaskDetailResp", task.Elements());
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
            WebDbStore.Delete("setRequest", "subject", subject, "key", key);
            WebDbStore.Insert("setRequest", "subject", subject, "key", key, "root", request.Name.LocalName, "xml", request.ToString(SaveOptions.DisableFormatting));
            return Reply("GenericResp", "errorCode", 0, "errorMessage", string.Empty);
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
        private static Type MessageType(string root)
        {
            return typeof(XMLHandler).Assembly.GetTypes().FirstOrDefault(t => t.IsClass && t.GetCustomAttribute<XmlRootAttribute>()?.ElementName == root)
                ?? typeof(XMLHandler).Assembly.GetTypes().FirstOrDefault(t => t.IsClass && t.IsPublic && t.Name == root);
        }

        /// <summary>The first value of an attribute or element of that name in the XML, or null.</summary>
        internal static string First(XElement xml, string name)
        {
            return xml.DescendantsAndSelf().Select(e => (string)e.Attribute(name) ?? (e.Name.LocalName == name && !e.HasElements ? e.Value : null)).FirstOrDefault(v => !string.IsNullOrEmpty(v));
        }

        /// <summary>A reply whose simple fields stand both as attributes and as elements, as the message classes read either.</summary>
        internal static XElement Reply(string root, params object[] nameValuePairs)
        {
            XElement reply = new XElement(root);
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
            {
                reply.SetAttributeValue((string)nameValuePairs[i], nameValuePairs[i + 1]);
                reply.Add(new XElement((string)nameValuePairs[i], nameValuePairs[i + 1]));
            }
            return reply;
        }
    }
}
