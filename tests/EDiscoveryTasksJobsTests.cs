using System;
using System.Net;
using System.Text.RegularExpressions;
using DM2WebDB;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The e-discovery task jobs (E12-E20 in shared/jobs.md), called through the host's routes.</summary>
    [Collection("host")]
    public class EDiscoveryTasksJobsTests
    {
        private const string Reviewer = "QSDK tok-reviewer-2";

        private static string CreateXml(string name, string entities, string email)
        {
            return "<EDiscoveryTasksProcessRequest><request><taskReq><tasks><CommcellProfileTask><taskInfo><summary>" + name + "</summary></taskInfo><taskProps>"
                + "<ProfileTaskProp><attrName>entities</attrName><attrVal>" + entities + "</attrVal></ProfileTaskProp>"
                + "<ProfileTaskProp><attrName>email</attrName><attrVal>" + email + "</attrVal></ProfileTaskProp>"
                + "</taskProps></CommcellProfileTask></tasks></taskReq></request><type>Create</type></EDiscoveryTasksProcessRequest>";
        }

        private static int CreateTask(string name, string entities = "[\"Email\",\"SSN\"]")
        {
            string resp = TestHost.Post("/TaskManager/ProcessTaskRequest", CreateXml(name, entities, "req-" + name + "@example.com"));
            return int.Parse(Regex.Match(resp, "<taskId>(\\d+)</taskId>").Groups[1].Value);
        }

        private static string Fails(string path, string token, string xml)
        {
            var response = TestHost.Send(path, token, xml);
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string Unique(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void CreatingARequestTaskStoresItWithItsEntitiesAndRequesterAndRefusesANameTwice()
        {
            string name = Unique("dsar");
            int first = CreateTask(name, "[\"Email\", \"SSN\", \"Email\"]");
            int second = CreateTask(Unique("dsar"));
            Assert.True(second > first);
            string stored = WebDbStore.Value("ediscoveryTask", "xml", "taskId", first);
            Assert.Contains("<attrName>EntityNameList</attrName><attrVal>Email,SSN</attrVal>", stored);
            Assert.Contains("<attrName>taskUserId</attrName><attrVal>req-" + name + "@example.com</attrVal>", stored);
            Assert.Equal("1", WebDbStore.Value("ediscoveryTask", "ownerId", "taskId", first));
            Assert.Contains("already exists", Fails("/TaskManager/ProcessTaskRequest", TestHost.Admin, CreateXml(name, "[\"Email\"]", "x@example.com")));
            Assert.Contains("Requester's email address is empty", Fails("/TaskManager/ProcessTaskRequest", TestHost.Admin, CreateXml(Unique("dsar"), "[\"Email\"]", " ")));
        }

        [Fact]
        public void TaskQueriesReadTheStoredTaskBack()
        {
            int taskId = CreateTask(Unique("query"));
            TestHost.Post("/TaskManager/ProcessTaskRequest", "<EDiscoveryTasksProcessRequest><request><taskReq><tasks><CommcellProfileTask><taskInfo><taskId>" + taskId + "</taskId></taskInfo><taskProps>"
                + "<ProfileTaskProp><attrName>entities</attrName><attrVal>[\"Phone\",\"IBAN\"]</attrVal></ProfileTaskProp><ProfileTaskProp><attrName>taskHandlerId</attrName><attrVal>7</attrVal></ProfileTaskProp>"
                + "<ProfileTaskProp><attrName>taskHandlerName</attrName><attrVal>fs7</attrVal></ProfileTaskProp><ProfileTaskProp><attrName>reviewSetId</attrName><attrVal>9</attrVal></ProfileTaskProp>"
                + "</taskProps></CommcellProfileTask></tasks></taskReq></request><type>Update</type></EDiscoveryTasksProcessRequest>");
            string ids = "<EDiscoveryTasksTaskIdRequest><taskId>" + taskId + "</taskId><userId>{0}</userId></EDiscoveryTasksTaskIdRequest>";
            Assert.Contains(">0</anyType>", TestHost.Post("/TaskManager/LoadEntities", string.Format(ids, 0)));
            Assert.Contains("<attrName>EntityNameList</attrName><attrVal>Phone,IBAN</attrVal>", WebDbStore.Value("ediscoveryTask", "xml", "taskId", taskId));
            Assert.Equal("<int>1</int>", TestHost.Post("/TaskManager/GetTaskOwnerId", string.Format(ids, 0)));
            Assert.Matches(">7</anyType>.*>fs7</anyType>.*>9</anyType>", TestHost.Post("/TaskManager/GetTaskFederatedSearch", string.Format(ids, 0)));
            Assert.Contains("<Delete>true</Delete>", TestHost.Post("/TaskManager/CheckUserPermissionAgainstTask", string.Format(ids, 1)));
            Assert.Contains("<Delete>false</Delete>", TestHost.Post("/TaskManager/CheckUserPermissionAgainstTask", string.Format(ids, 2)));
            string unknown = ids.Replace("<taskId>" + taskId, "<taskId>987654");
            Assert.Contains("Could not find task", TestHost.Post("/TaskManager/LoadEntities", string.Format(unknown, 0)));
            Assert.Contains("privilege", Fails("/TaskManager/GetTaskOwnerId", TestHost.Admin, string.Format(unknown, 0)));
        }

        [Fact]
        public void DeletingATaskNeedsThePermissionAndRemovesIt()
        {
            int taskId = CreateTask(Unique("del"));
            string xml = "<EDiscoveryTasksTaskRequest><taskId>" + taskId + "</taskId></EDiscoveryTasksTaskRequest>";
            Assert.Contains("privilege", Fails("/TaskManager/DeleteTask", Reviewer, xml));
            Assert.NotNull(WebDbStore.Find("ediscoveryTask", "taskId", taskId));
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/TaskManager/DeleteTask", xml));
            Assert.Null(WebDbStore.Find("ediscoveryTask", "taskId", taskId));
            Assert.Contains("Task Id is invalid", Fails("/TaskManager/DeleteTask", TestHost.Admin, "<EDiscoveryTasksTaskRequest><taskId>0</taskId></EDiscoveryTasksTaskRequest>"));
        }
    }
}
