// Stand-in for the management server's XML interface: requests by message id, answered from the stand-in's tables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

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
