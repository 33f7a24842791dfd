/*
 * Exercises the e-discovery task routes of the in-process host and checks their effects in the
 * WebDbStore tables, the index server cores and the stored job rows. CreateXml and CreateTask
 * build and post Create requests. ReviewTask seeds a full review setup, indexes its documents and
 * then updates the task to point at that setup. Doc reads an indexed document back, and Fails
 * asserts a server error and returns its body. All tests share the "host" collection, so xUnit
 * runs them one at a time against the same store. Each test uses its own block of ids (8101, 8201,
 * …) and Unique names so rows left by one test don't collide with another.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using com.pelvevel.biz.host;
using DM2WebDB;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The e-discovery task jobs (E12-E20 in shared/jobs.md), called through the host's routes.</summary>
    [Collection("host")]
    public class EDiscoveryTasksJobsTests
    {
        /// <summary>
        /// Authorization token for a non-admin user. Configuring progress and deleting with it are
        /// expected to fail with a privilege message until the task is shared with user 2.
        /// </summary>
        private const string Reviewer = "QSDK tok-reviewer-2";

        /// <summary>
        /// Builds a Create request by plain concatenation, so name, entities and email must already
        /// be XML-safe. The entities argument is a JSON array string placed in the entities
        /// attrVal, and the email becomes the requester.
        /// </summary>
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
            // If the response holds no taskId, Groups[1].Value is empty and int.Parse throws, so
            // the test fails at the point of creation rather than later.
            return int.Parse(Regex.Match(resp, "<taskId>(\\d+)</taskId>").Groups[1].Value);
        }

        /// <summary>
        /// A single static client posts documents straight to the index server's update endpoint
        /// for every ReviewTask call.
        /// </summary>
        private static readonly HttpClient index = new HttpClient();

        /// <summary>A task under review: datasource ds with the docs, handler ds+1, federated search ds+2 on datasource ds+3, review set ds+4.</summary>
        private static int ReviewTask(int ds, string docsJson, string extraProps = "")
        {
            // Keys the core on contentid, the field that Doc later matches on, so that posted
            // documents are identified by that value.
            Program.IndexServer.GetCore("DC_edtask_" + ds, true).UniqueKey = "contentid";
            // Datasource ds owns the core the documents go into. Its actual_core_name is what the
            // routes use to reach the index for that datasource id.
            WebDbStore.Insert("datasource", "ci_id", ds, "ci_name", "DC_edtask_" + ds, "cloud_id", 1, "ClientId", 3, "actual_core_name", "DC_edtask_" + ds, "core_name", "DC_edtask_" + ds,
                "dsTypeId", (int)DM2ContentIndexingMsg.SEDSType.FS, "subclient_type", "FS", "Permission_SetIds", (int)com.pelvevel.biz.sea.PERMISSION.postData);
            // Datasource ds+3 carries the federated search view and has no core of its own here.
            WebDbStore.Insert("datasource", "ci_id", ds + 3, "ci_name", "fs" + ds, "cloud_id", 1, "actual_core_name", "fs" + ds, "ClientId", 3, "dsTypeId", (int)DM2ContentIndexingMsg.SEDSType.FS, "subclient_type", "FS");
            // Review set container ds+4. Its userGuid is the same string the export test passes to
            // TestHost.Zip to fetch the download.
            WebDbStore.Insert("container", "containerId", ds + 4, "containerGuid", "rs-" + ds, "containerName", "rs" + ds, "entityType", (int)com.pelvevel.biz.Ediscovery.Container_Type.Review_Set_Container,
                "userGuid", "5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11");
            // The chain the routes follow is task → federated view ds+2 (Status 2, on ds+3) →
            // handler view ds+1 (Status 1, on ds) → core of ds. The federated view refers to the
            // handler only through searchViewIds.
            WebDbStore.Insert("searchView", "SearchViewId", ds + 1, "DataSourceId", ds, "SearchViewName", "h" + ds, "Status", 1, "OwnerUserId", 1, "ViewInfo", "{\"query\":\"fq=*:*\"}");
            WebDbStore.Insert("searchView", "SearchViewId", ds + 2, "DataSourceId", ds + 3, "SearchViewName", "fs" + ds, "Status", 2, "OwnerUserId", 1, "ViewInfo", "{\"searchViewIds\":[" + (ds + 1) + "]}");
            // Workflow rows are looked up by name when jobs are launched: FileOperationsBulk for
            // per-task bulk deletes and FileOperations for file actions. Both are inserted on
            // every call.
            WebDbStore.Insert("workflow", "name", "FileOperationsBulk", "id", 41, "clientId", 2);
            WebDbStore.Insert("workflow", "name", "FileOperations", "id", 42, "clientId", 2);
            // commit=true makes the documents searchable before the task is updated and the test
            // queries them. EnsureSuccessStatusCode throws on a non-2xx reply.
            index.PostAsync("http://127.0.0.1:" + DM2WebLib.dmConf.GetSetting("IndexServerPort", "") + "/solr/DC_edtask_" + ds + "/update?commit=true",
                new StringContent(docsJson, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
            // The task is created and then updated to point at the setup. For ds 8101,
            // taskHandlerId is 8103, taskHandlerName is fs8101 and reviewSetId is 8105, which is
            // why the review test's consent field is ConsentFor_8105_b. extraProps appends
            // test-specific properties such as type or Approvers.
            int taskId = CreateTask(Unique("review"));
            TestHost.Post("/TaskManager/ProcessTaskRequest", "<EDiscoveryTasksProcessRequest><request><taskReq><tasks><CommcellProfileTask><taskInfo><taskId>" + taskId + "</taskId></taskInfo><taskProps>"
                + Prop("taskHandlerId", (ds + 2).ToString()) + Prop("taskHandlerName", "fs" + ds) + Prop("reviewSetId", (ds + 4).ToString()) + extraProps
                + "</taskProps></CommcellProfileTask></tasks></taskReq></request><type>Update</type></EDiscoveryTasksProcessRequest>");
            return taskId;
        }

        /// <summary>
        /// Builds one task property without escaping. The value may be a JSON string, as for entity
        /// values or Reviewers.
        /// </summary>
        private static string Prop(string name, string value) => "<ProfileTaskProp><attrName>" + name + "</attrName><attrVal>" + value + "</attrVal></ProfileTaskProp>";

        /// <summary>
        /// Single throws when no document, or more than one, has that contentid. Each contentid
        /// must therefore appear once per core.
        /// </summary>
        private static JObject Doc(int ds, string contentId) => Program.IndexServer.GetCore("DC_edtask_" + ds, false).Snapshot().Single(d => (string)d["contentid"] == contentId);

        /// <summary>
        /// Sends with an explicit token and requires HTTP 500. It returns the body so callers can
        /// check the error message.
        /// </summary>
        private static string Fails(string path, string token, string xml)
        {
            var response = TestHost.Send(path, token, xml);
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Adds the first 8 hex digits of a new Guid, with no hyphens in the "N" format, e.g.
        /// "dsar-1a2b3c4d". This keeps task names unique across test runs, which the duplicate-name
        /// check requires.
        /// </summary>
        private static string Unique(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Creating a task should store its entity names deduplicated, record the requester and
        /// owner, reject an existing name and reject a blank requester email.
        /// </summary>
        [Fact]
        public void CreatingARequestTaskStoresItWithItsEntitiesAndRequesterAndRefusesANameTwice()
        {
            string name = Unique("dsar");
            // The repeated Email and the space after the comma are expected to collapse to
            // "Email,SSN" in the stored EntityNameList.
            int first = CreateTask(name, "[\"Email\", \"SSN\", \"Email\"]");
            int second = CreateTask(Unique("dsar"));
            // Task ids come back increasing in creation order.
            Assert.True(second > first);
            string stored = WebDbStore.Value("ediscoveryTask", "xml", "taskId", first);
            Assert.Contains("<attrName>EntityNameList</attrName><attrVal>Email,SSN</attrVal>", stored);
            Assert.Contains("<attrName>taskUserId</attrName><attrVal>req-" + name + "@example.com</attrVal>", stored);
            Assert.Equal("1", WebDbStore.Value("ediscoveryTask", "ownerId", "taskId", first));
            // Reuses the first task's name, so the create must fail even though entities and email
            // differ.
            Assert.Contains("already exists", Fails("/TaskManager/ProcessTaskRequest", TestHost.Admin, CreateXml(name, "[\"Email\"]", "x@example.com")));
            // An email of a single space counts as empty.
            Assert.Contains("Requester's email address is empty", Fails("/TaskManager/ProcessTaskRequest", TestHost.Admin, CreateXml(Unique("dsar"), "[\"Email\"]", " ")));
        }

        /// <summary>
        /// Configure changes the progress of a task only for users allowed to. The later part
        /// checks that configuring with reviewers and entity values builds handler and federated
        /// searches and shares the task.
        /// </summary>
        [Fact]
        public void ConfiguringATaskChangesItsProgressForThoseWhoMayViewIt()
        {
            int taskId = CreateTask(Unique("conf"));
            // Template reused through the test. Its only placeholder {0} receives the task
            // properties, and later steps retarget it to another task by string replacement.
            string configure = "<EDiscoveryTasksProcessRequest><request><taskReq><tasks><CommcellProfileTask><taskInfo><taskId>" + taskId + "</taskId></taskInfo><taskProps>{0}</taskProps>"
                + "</CommcellProfileTask></tasks></taskReq></request><type>Configure</type></EDiscoveryTasksProcessRequest>";
            // A Configure carrying only progress succeeds and keeps the entity list written at
            // creation.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/TaskManager/ProcessTaskRequest", string.Format(configure, Prop("progress", "TASK_WIZARD_COMPLETE"))));
            string stored = WebDbStore.Value("ediscoveryTask", "xml", "taskId", taskId);
            Assert.Contains("<attrName>progress</attrName><attrVal>TASK_WIZARD_COMPLETE</attrVal>", stored);
            Assert.Contains("<attrName>EntityNameList</attrName><attrVal>Email,SSN</attrVal>", stored);
            // The reviewer has not been given access to this task, so changing its progress is
            // refused.
            Assert.Contains("privilege", Fails("/TaskManager/ProcessTaskRequest", Reviewer, string.Format(configure, Prop("progress", "Completed"))));
            // EnableContentSearch alone is not accepted as a configuration of an existing task.
            Assert.Contains("Failed to edit existing task", Fails("/TaskManager/ProcessTaskRequest", TestHost.Admin, string.Format(configure, Prop("EnableContentSearch", "true"))));

            // With reviewers, on a project (made by the auditor) whose federated source 8053 holds one mailbox source 8051 (its handler view 8052):
            // a handler on 8051 querying the task's entity values, the task's federated source over it, the task saved with both and shared with
            // the reviewer and the project's owner, who may view it (the reviewer change its progress).
            WebDbStore.Upsert("planProp", new object[] { "planId", 8055, "name", "Analytics Index Server Id" }, "value", "3");
            // The project is created with the auditor's token, so the auditor is its owner. Its
            // clientId is captured as a string; it is empty if the reply has none.
            string project = Regex.Match(TestHost.Send("/EDiscoverySvc/CreateEdiscoveryClient", "QSDK tok-auditor-3", "<CreatePseudoClientRequest><clientInfo>"
                + "<plan><planId>8055</planId></plan><edgeDrivePseudoClientProperties><eDiscoveryInfo><numberOfCustodians>1</numberOfCustodians>"
                + "</eDiscoveryInfo></edgeDrivePseudoClientProperties></clientInfo><entity><clientName>" + Unique("matter")
                + "</clientName></entity></CreatePseudoClientRequest>").Content.ReadAsStringAsync().Result, "<clientId>(\\d+)</clientId>").Groups[1].Value;
            // Mailbox datasource 8051 is the project's only source. Configuring the task later
            // creates a handler view on it named "mbx8051_<taskId>".
            WebDbStore.Insert("datasource", "ci_id", 8051, "ci_name", "mbx8051", "cloud_id", 1, "ClientId", 3, "actual_core_name", "DC_edtask_8051",
                "core_name", "DC_edtask_8051", "dsTypeId", (int)DM2ContentIndexingMsg.SEDSType.USER_WITH_SMTP_SCHEMA,
                "subclient_type", "USER_WITH_SMTP_SCHEMA");
            WebDbStore.Insert("datasource", "ci_id", 8053, "ci_name", "fed8053", "cloud_id", 1, "actual_core_name", "fed8053", "ClientId", 3,
                "dsTypeId", (int)DM2ContentIndexingMsg.SEDSType.FS, "subclient_type", "FS");
            WebDbStore.Insert("searchView", "SearchViewId", 8052, "DataSourceId", 8051, "SearchViewName", "h8051", "Status", 1, "OwnerUserId", 1,
                "ViewInfo", "{\"query\":\"fq=*:*\"}");
            WebDbStore.Insert("searchView", "SearchViewId", 8054, "DataSourceId", 8053, "SearchViewName", "fed8053", "Status", 2, "OwnerUserId", 1,
                "ViewInfo", "{\"searchViewIds\":[8052]}");
            // Links the project to federated source 8053 and data source 8051, which is how
            // configuration finds where to build the task's handler.
            TestHost.Post("/EDiscoverySvc/SetEDiscoveryClientProperties", "<SetEDiscoveryClientPropertiesRequest><eDiscoveryClientProp>"
                + "<eDiscoveryClient><clientId>" + project + "</clientId></eDiscoveryClient><eDiscoveryClientInfo><federatedDataSource>"
                + "<seaDataSourceId>8053</seaDataSourceId></federatedDataSource><dataSources><SEADataSourceEntity><seaDataSourceId>8051</seaDataSourceId>"
                + "</SEADataSourceEntity></dataSources></eDiscoveryClientInfo></eDiscoveryClientProp></SetEDiscoveryClientPropertiesRequest>");
            // Entity values are given per entity name as JSON arrays and spliced into the create
            // request just before </taskProps>.
            string name = Unique("cfg"), values = Prop("Phone", "[\"+1 555 0100\",\"+1 555 0199\"]") + Prop("IBAN", "[\"DE89370400440532013000\"]");
            string created = TestHost.Post("/TaskManager/ProcessTaskRequest",
                CreateXml(name, "[\"Phone\",\"IBAN\"]", "req@example.com").Replace("</taskProps>", values + "</taskProps>"));
            int reviewed = int.Parse(Regex.Match(created, "<taskId>(\\d+)</taskId>").Groups[1].Value);
            // Retargets the template from the first task to the new one by replacing
            // "taskId>"+taskId, and puts the project's clientId into the request.
            TestHost.Post("/TaskManager/ProcessTaskRequest", string.Format(configure.Replace("taskId>" + taskId, "taskId>" + reviewed)
                .Replace("<request>", "<request><clientId>" + project + "</clientId>"), Prop("Reviewers", "[{\"id\":2,\"name\":\"reviewer\"}]")));
            // Each value becomes a quoted term and all terms are ORed in request order. Both Phone
            // values come first, then the IBAN. The query is stored URL-escaped in the handler's
            // ViewInfo.
            string handler = WebDbStore.Value("searchView", "SearchViewId", "DataSourceId", 8051, "SearchViewName", "mbx8051_" + reviewed);
            Assert.Contains(Uri.EscapeDataString("(Phone:(\"+1 555 0100\")) OR (Phone:(\"+1 555 0199\")) OR (IBAN:(\"DE89370400440532013000\"))"),
                WebDbStore.Value("searchView", "ViewInfo", "SearchViewId", handler));
            stored = WebDbStore.Value("ediscoveryTask", "xml", "taskId", reviewed);
            // The federated source name is the task name with hyphens removed, the task id and
            // "_federated". For example, "cfg-1a2b3c4d" with id 57 gives
            // "cfg1a2b3c4d_57_federated".
            string fedName = name.Replace("-", "") + "_" + reviewed + "_federated";
            Assert.Contains("<attrName>taskHandlerName</attrName><attrVal>" + fedName + "</attrVal>", stored);
            // The project id is stored wrapped in commas.
            Assert.Contains("<attrName>clientId</attrName><attrVal>," + project + ",</attrVal>", stored);
            // The federated view is found through taskHandlerId and must sit on the datasource
            // named fedName. It must list the new handler in its searchViewIds.
            string fedView = Regex.Match(stored, "<attrName>taskHandlerId</attrName><attrVal>(\\d+)<").Groups[1].Value;
            Assert.Contains("[" + handler + "]", WebDbStore.Value("searchView", "ViewInfo", "SearchViewId", fedView,
                "DataSourceId", WebDbStore.Value("datasource", "ci_id", "ci_name", fedName)));
            // User 2 (a reviewer) and user 3 (the auditor who owns the project) can both view the
            // task.
            string ids = "<EDiscoveryTasksTaskIdRequest><taskId>" + reviewed + "</taskId><userId>{0}</userId></EDiscoveryTasksTaskIdRequest>";
            Assert.Contains("<View>true</View>", TestHost.Post("/TaskManager/CheckUserPermissionAgainstTask", string.Format(ids, 2)));
            Assert.Contains("<View>true</View>", TestHost.Post("/TaskManager/CheckUserPermissionAgainstTask", string.Format(ids, 3)));
            string completed = string.Format(configure.Replace("taskId>" + taskId, "taskId>" + reviewed), Prop("progress", "Completed"));
            // After sharing, the same Configure that was refused earlier succeeds for the
            // reviewer.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Send("/TaskManager/ProcessTaskRequest", Reviewer, completed)
                .Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// The Update stores handler 7, name fs7 and review set 9. The query routes must read these
        /// values back, along with the owner and per-user permissions.
        /// </summary>
        [Fact]
        public void TaskQueriesReadTheStoredTaskBack()
        {
            int taskId = CreateTask(Unique("query"));
            TestHost.Post("/TaskManager/ProcessTaskRequest", "<EDiscoveryTasksProcessRequest><request><taskReq><tasks><CommcellProfileTask><taskInfo><taskId>" + taskId + "</taskId></taskInfo><taskProps>"
                + "<ProfileTaskProp><attrName>entities</attrName><attrVal>[\"Phone\",\"IBAN\"]</attrVal></ProfileTaskProp><ProfileTaskProp><attrName>taskHandlerId</attrName><attrVal>7</attrVal></ProfileTaskProp>"
                + "<ProfileTaskProp><attrName>taskHandlerName</attrName><attrVal>fs7</attrVal></ProfileTaskProp><ProfileTaskProp><attrName>reviewSetId</attrName><attrVal>9</attrVal></ProfileTaskProp>"
                + "</taskProps></CommcellProfileTask></tasks></taskReq></request><type>Update</type></EDiscoveryTasksProcessRequest>");
            string ids = "<EDiscoveryTasksTaskIdRequest><taskId>" + taskId + "</taskId><userId>{0}</userId></EDiscoveryTasksTaskIdRequest>";
            // The owner is 1 whatever userId the request carries.
            Assert.Equal("<int>1</int>", TestHost.Post("/TaskManager/GetTaskOwnerId", string.Format(ids, 0)));
            // The federated search is returned as handler id, handler name and review set id, in
            // that order.
            Assert.Matches(">7</anyType>.*>fs7</anyType>.*>9</anyType>", TestHost.Post("/TaskManager/GetTaskFederatedSearch", string.Format(ids, 0)));
            // User 1 may delete; user 2 may not until an association row grants rights.
            Assert.Contains("<Delete>true</Delete>", TestHost.Post("/TaskManager/CheckUserPermissionAgainstTask", string.Format(ids, 1)));
            Assert.Contains("<Delete>false</Delete>", TestHost.Post("/TaskManager/CheckUserPermissionAgainstTask", string.Format(ids, 2)));
            // Grants user 2 View and Edit on this task as a ";"-separated list. Delete and Create
            // must stay false.
            WebDbStore.Insert("association", "userId", 2, "entityType", (int)CvEntitiesMsg.EntityType.EDISCOVERY_TASK_ENTITY, "entityId", taskId,
                "permissions", (int)com.pelvevel.biz.Ediscovery.LOPRFeature.EDiscoveryTaskView + ";" + (int)com.pelvevel.biz.Ediscovery.LOPRFeature.EDiscoveryTaskEdit);
            string shared = TestHost.Post("/TaskManager/CheckUserPermissionAgainstTask", string.Format(ids, 2));
            Assert.Contains("<View>true</View>", shared);
            Assert.Contains("<Edit>true</Edit>", shared);
            Assert.Contains("<Delete>false</Delete>", shared);
            Assert.Contains("<Create>false</Create>", shared);
            // An id with no task yields a privilege error rather than a not-found error.
            string unknown = ids.Replace("<taskId>" + taskId, "<taskId>987654");
            Assert.Contains("privilege", Fails("/TaskManager/GetTaskOwnerId", TestHost.Admin, string.Format(unknown, 0)));
            // The configure flow loads the entities (the Update dropped their names) and writes their names back before it fails (no values).
            Fails("/TaskManager/ProcessTaskRequest", TestHost.Admin, "<EDiscoveryTasksProcessRequest><request><taskReq><tasks><CommcellProfileTask><taskInfo>"
                + "<taskId>" + taskId + "</taskId></taskInfo><taskProps>" + Prop("Reviewers", "[{\"id\":2,\"name\":\"reviewer\"}]")
                + "</taskProps></CommcellProfileTask></tasks></taskReq></request><type>Configure</type></EDiscoveryTasksProcessRequest>");
            // The failure message is ignored. Only the stored xml read after the failed call
            // matters.
            Assert.Contains("<attrName>EntityNameList</attrName><attrVal>Phone,IBAN</attrVal>", WebDbStore.Value("ediscoveryTask", "xml", "taskId", taskId));
        }

        /// <summary>
        /// Delete is refused for the reviewer and leaves the row. It succeeds as admin, and id 0 is
        /// rejected.
        /// </summary>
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

        /// <summary>
        /// UpdateTask writes a field to the documents matched by q on the given datasource, and
        /// UpdateDocuments writes to a single document by guid.
        /// </summary>
        [Fact]
        public void ReviewDecisionsAreWrittenToTheTasksDocumentsOnly()
        {
            // a3 is in the same core but its data_source is 8199, so it must not receive the
            // consent field.
            int taskId = ReviewTask(8101, "[{\"contentid\":\"a1\",\"data_source\":\"8101\"},{\"contentid\":\"a2\",\"data_source\":\"8101\"},{\"contentid\":\"a3\",\"data_source\":\"8199\"}]");
            // Format templates for the UpdateTask request and for a single name/value pair.
            const string update = "<EDiscoveryTasksTaskRequest><taskId>{0}</taskId><request><nameValues>{1}</nameValues></request></EDiscoveryTasksTaskRequest>";
            const string nv = "<NameValueMap><name>{0}</name><value>{1}</value></NameValueMap>";
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/TaskManager/UpdateTask", string.Format(update, taskId,
                string.Format(nv, "datasourceId", 8101) + string.Format(nv, "q", "*:*") + string.Format(nv, "ConsentFor_8105_b", "true"))));
            Assert.Equal("true", (string)Doc(8101, "a1")["ConsentFor_8105_b"]);
            Assert.Equal("true", (string)Doc(8101, "a2")["ConsentFor_8105_b"]);
            Assert.Null(Doc(8101, "a3")["ConsentFor_8105_b"]);
            // guid selects the document by contentid, so only a2 gains Reviewed_b.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/TaskManager/UpdateDocuments", "<EDiscoveryTasksDatasourceRequest><datasourceId>8101</datasourceId><request><indexItems>"
                + "<CVCentralIndexItem><guid>a2</guid><customProperties><nameValues>" + string.Format(nv, "Reviewed_b", "true") + "</nameValues></customProperties></CVCentralIndexItem></indexItems></request></EDiscoveryTasksDatasourceRequest>"));
            Assert.Equal("true", (string)Doc(8101, "a2")["Reviewed_b"]);
            Assert.Null(Doc(8101, "a1")["Reviewed_b"]);
            // An empty nameValues gives error 1001 in a normal reply rather than an HTTP 500.
            Assert.Contains("<errorCode>1001</errorCode>", TestHost.Post("/TaskManager/UpdateTask", string.Format(update, taskId, "")));
            // A non-numeric datasourceId is reported in the reply body.
            Assert.Contains("Invalid datasource Id", TestHost.Post("/TaskManager/UpdateTask", string.Format(update, taskId, string.Format(nv, "datasourceId", "x"))));
        }

        /// <summary>
        /// DeleteByTaskId launches a FileOperationsBulk job whose input names the task and the
        /// eDelete command.
        /// </summary>
        [Fact]
        public void DeletingATasksItemsRunsTheBulkWorkflowPerHandler()
        {
            int taskId = ReviewTask(8201, "[{\"contentid\":\"b1\",\"data_source\":\"8201\"}]");
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/TaskManager/DeleteByTaskId", "<EDiscoveryTasksTaskRequest><taskId>" + taskId + "</taskId></EDiscoveryTasksTaskRequest>"));
            // Single requires exactly one bulk job carrying this task id.
            var job = WebDbStore.Select("job", "job_type", "FileOperationsBulk").Single(j => WebDbStore.Str(j, "workflowInput").Contains("<taskId>" + taskId + "</taskId>"));
            Assert.Contains("<reqCmd>eDelete</reqCmd>", WebDbStore.Str(job, "workflowInput"));
            // A non-numeric task id fails with HTTP 500.
            Assert.Contains("Invalid taskId", Fails("/TaskManager/DeleteByTaskId", TestHost.Admin, "<EDiscoveryTasksTaskRequest><taskId>none</taskId></EDiscoveryTasksTaskRequest>"));
        }

        /// <summary>
        /// GetData passes queryParams to the datasource's core and returns the raw answer.
        /// </summary>
        [Fact]
        public void RawIndexQueryAnswersFromTheDatasourcesCore()
        {
            ReviewTask(8301, "[{\"contentid\":\"c1\",\"FileName\":\"plan.txt\"},{\"contentid\":\"c2\",\"FileName\":\"memo.txt\"}]");
            // &amp; is the XML form of &, so the core receives q=FileName:plan.txt&wt=json.
            string found = TestHost.Post("/TaskManager/GetData", "<EDiscoveryTasksGetDataRequest><datasourceId>8301</datasourceId><queryParams>q=FileName:plan.txt&amp;wt=json</queryParams></EDiscoveryTasksGetDataRequest>");
            Assert.Contains("\"numFound\":1", found);
            Assert.Contains("c1", found);
            Assert.DoesNotContain("c2", found);
            // Datasource 8399 has no row, so the query fails.
            Fails("/TaskManager/GetData", TestHost.Admin, "<EDiscoveryTasksGetDataRequest><datasourceId>8399</datasourceId><queryParams>q=*:*</queryParams></EDiscoveryTasksGetDataRequest>");
        }

        /// <summary>
        /// InvokeWorkflow starts the approval workflow with the task's type, approvers and notify
        /// address. ProceedByTaskId starts the operation itself.
        /// </summary>
        [Fact]
        public void ApprovalAndProceedRunTheTasksWorkflows()
        {
            // The approval workflow is looked up by this name.
            WebDbStore.Insert("workflow", "name", "GDPR task approval", "id", 43, "clientId", 2);
            int taskId = ReviewTask(8401, "[{\"contentid\":\"e1\"}]", Prop("type", "delete") + Prop("DeleteFromBackup", "true") + Prop("email", "custodian@example.com")
                + Prop("Approvers", "[{\"id\":2,\"name\":\"reviewer\",\"text\":\"Reviewer\"}]"));
            string task = "<EDiscoveryTasksTaskRequest><taskId>" + taskId + "</taskId></EDiscoveryTasksTaskRequest>";
            string invoked = TestHost.Post("/TaskManager/InvokeWorkflow", task);
            Assert.Contains("<errorCode>0</errorCode>", invoked);
            string input = WebDbStore.Value("job", "workflowInput", "job_id", Regex.Match(invoked, "<jobId>(\\d+)</jobId>").Groups[1].Value);
            Assert.Contains("<INP_OPERATION_TYPE>delete</INP_OPERATION_TYPE><INP_TASK_ID>" + taskId + "</INP_TASK_ID>", input);
            // Approver id 2 is expected to appear in the input as this user guid string.
            Assert.Contains("<INP_APPROVER_USERS>9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22</INP_APPROVER_USERS>", input);
            Assert.Contains("<INP_NOTIFY_USERS>custodian@example.com</INP_NOTIFY_USERS>", input);
            string proceeded = TestHost.Post("/TaskManager/ProceedByTaskId", "<EDiscoveryTasksTaskIdRequest><taskId>" + taskId + "</taskId></EDiscoveryTasksTaskIdRequest>");
            input = WebDbStore.Value("job", "workflowInput", "job_id", Regex.Match(proceeded, "<jobId>(\\d+)</jobId>").Groups[1].Value);
            Assert.Contains("<taskId>" + taskId + "</taskId>", input);
            // The proceed job carries the task id and the Delete command.
            Assert.Contains("<reqCmd>Delete</reqCmd>", input);
            int plain = CreateTask(Unique("plain"));
            // A task created without a type property can't start an approval.
            Assert.Contains("There is no task type", Fails("/TaskManager/InvokeWorkflow", TestHost.Admin, task.Replace(taskId.ToString(), plain.ToString())));
            Assert.Contains("Invalid request id", Fails("/TaskManager/ProceedByTaskId", TestHost.Admin, "<EDiscoveryTasksTaskIdRequest><taskId>0</taskId></EDiscoveryTasksTaskIdRequest>"));
        }

        /// <summary>
        /// Builds the files JSON for actions. The path is used as both filePath and DocumentId,
        /// with datasource 8501 and ClientId 4. Paths are not escaped, so they must hold no quote
        /// or backslash.
        /// </summary>
        private static string Files(int datasourceType, params string[] paths) => "[" + string.Join(",", paths.Select(p =>
            "{\"datasourceId\":\"8501\",\"filePath\":\"" + p + "\",\"loginName\":\"admin\",\"DocumentId\":\"" + p + "\",\"ClientId\":4,\"DatasourceType\":" + datasourceType + "}")) + "]";

        /// <summary>
        /// File actions launch FileOperations or FileOperationsBulk jobs that
        /// GetBulkJobOperationStatus reports per datasource. Handler 8502 is the handler view
        /// ReviewTask made for 8501.
        /// </summary>
        [Fact]
        public void FileActionsRunWorkflowsAndReportTheirJobs()
        {
            ReviewTask(8501, "[{\"contentid\":\"f1\"}]");
            // The non-ASCII path checks that the file list survives encoding into the workflow
            // input.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/TaskManager/PerformEDiscoveryActionLaunchTask",
                "<EDiscoveryActionReq><operation>MOVEAWAY</operation><handlerId>8502</handlerId><files>"
                + Files(5, "/data/move-8501.txt", "/data/Größe-8501.txt") + "</files></EDiscoveryActionReq>"));
            // The files are stored base64-encoded in CDATA inside <files…>. The regex takes text
            // up to the first ']', and the UTF-8 decoding of it must contain both paths.
            var job = WebDbStore.Select("job", "job_type", "FileOperations")
                .Where(j => WebDbStore.Str(j, "workflowInput").Contains("<reqCmd>MOVEAWAY</reqCmd>"))
                .Single(j => new[] { "/data/move-8501.txt", "/data/Größe-8501.txt" }.All(Encoding.UTF8.GetString(
                Convert.FromBase64String(Regex.Match(WebDbStore.Str(j, "workflowInput"), "<files[^>]*><!\\[CDATA\\[([^\\]]*)\\]").Groups[1].Value)).Contains));
            string status = TestHost.Post("/TaskManager/GetBulkJobOperationStatus", "<EDiscoveryTasksDatasourceRequest><datasourceId>8501</datasourceId></EDiscoveryTasksDatasourceRequest>");
            Assert.Contains("<jobId>" + WebDbStore.Str(job, "job_id") + "</jobId>", status);
            Assert.Contains("<jobType>FileOperations</jobType>", status);
            // With DatasourceType 27 and no handler, the call returns error 1 in a normal reply
            // listing both paths, instead of launching a job.
            string deleted = TestHost.Post("/TaskManager/PerformEDiscoveryAction", "<EDiscoveryActionReq><operation>DELETE</operation><files>" + Files(27, "/od/x.txt", "/od/y.txt") + "</files></EDiscoveryActionReq>");
            Assert.Contains("<errorCode>1</errorCode>", deleted);
            Assert.Contains("/od/x.txt", deleted);
            Assert.Contains("/od/y.txt", deleted);
            // Without files the request is rejected with HTTP 500.
            Assert.Contains("Invalid request", Fails("/TaskManager/PerformEDiscoveryAction", TestHost.Admin, "<EDiscoveryActionReq><operation>DELETE</operation></EDiscoveryActionReq>"));
            // Multi-handler view 8509 on datasource 8504 lists handler 8502. A bulk delete through
            // it must still launch FileOperationsBulk.
            WebDbStore.Insert("searchView", "SearchViewId", 8509, "DataSourceId", 8504, "SearchViewName", "multi8501", "Status", (int)DM2WebDB.sea.dbSearchHandler.SESearchViewStatusTypes.MultiHandlerSearch,
                "OwnerUserId", 1, "ViewInfo", "{\"searchViewIds\":[8502]}");
            // Doubled braces are literal braces for string.Format; only {0} is the handler id.
            string bulkXml = "<EDiscoveryActionReq><operation>DELETE</operation><handlerId>{0}</handlerId><isBulkOperation>true</isBulkOperation>"
                + "<searchRequest>{{\"searchParams\":[{{\"key\":\"q\",\"value\":\"*:*\"}}]}}</searchRequest></EDiscoveryActionReq>";
            string bulk = TestHost.Post("/TaskManager/PerformEDiscoveryActionLaunchTask", string.Format(bulkXml, 8509));
            Assert.Equal("FileOperationsBulk", WebDbStore.Value("job", "job_type", "job_id", Regex.Match(bulk, "<jobId>(\\d+)</jobId>").Groups[1].Value));
            // A managed search view sitting directly on 8501 also starts a bulk job, and that job
            // is reported under datasource 8501.
            WebDbStore.Insert("searchView", "SearchViewId", 8508, "DataSourceId", 8501, "SearchViewName", "managed8501", "Status", (int)DM2WebDB.sea.dbSearchHandler.SESearchViewStatusTypes.ManagedSearch,
                "OwnerUserId", 1, "ViewInfo", "{\"query\":\"fq=*:*\"}");
            bulk = TestHost.Post("/TaskManager/PerformEDiscoveryActionLaunchTask", string.Format(bulkXml, 8508));
            Assert.Contains("<jobId>" + Regex.Match(bulk, "<jobId>(\\d+)</jobId>").Groups[1].Value + "</jobId>", TestHost.Post("/TaskManager/GetBulkJobOperationStatus",
                "<EDiscoveryTasksDatasourceRequest><datasourceId>8501</datasourceId></EDiscoveryTasksDatasourceRequest>"));
        }

        /// <summary>
        /// Export collects only the documents carrying the review set's consent field, restores
        /// their files and zips them under the review set.
        /// </summary>
        [Fact]
        public void ExportingATaskZipsItsConsentedItems()
        {
            // Fields shared by both documents that mark them as files of datasource 8601.
            const string file = "\"IsFile\":1,\"data_source\":\"8601\",\"ClientId\":4,\"AchiveFileId\":7,\"ApplicationId\":11,\"AppType\":29,\"CommcellNumber\":1";
            string folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "edt-" + Guid.NewGuid().ToString("N"))).FullName;
            foreach (string g in new[] { "g1", "g2" })
                System.IO.File.WriteAllText(System.IO.Path.Combine(folder, g + ".txt"), "live file " + g);
            // JsonConvert.ToString quotes the path and escapes its backslashes, so it can be
            // embedded as a JSON value.
            Func<string, string> url = g => Newtonsoft.Json.JsonConvert.ToString(System.IO.Path.Combine(folder, g + ".txt"));
            // Review set is 8605, so only g1, with ConsentFor_8605_b true, is expected in the zip.
            // g2 has the file but no consent.
            int taskId = ReviewTask(8601, "[{\"contentid\":\"g1\",\"ConsentFor_8605_b\":true,\"Url\":" + url("g1") + "," + file + "},{\"contentid\":\"g2\",\"Url\":" + url("g2") + "," + file + "}]",
                Prop("taskUserId", "req@example.com"));
            string resp = TestHost.Post("/TaskManager/ExportByTaskId", "<EDiscoveryTasksTaskRequest><taskId>" + taskId + "</taskId></EDiscoveryTasksTaskRequest>");
            Assert.Contains("Restore to Zip started successfully", resp);
            // The zip holds exactly one entry, whose content is g1's file.
            Assert.Equal("live file g1", Assert.Single(TestHost.Zip("5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11", Regex.Match(resp, "<downloadId>([^<]*)</downloadId>").Groups[1].Value)).Value);
            Assert.StartsWith("Multi_File_Download_", WebDbStore.Value("download", "Description", "containerGuid", "rs-8601"));
            Assert.Contains("Could not find task", Fails("/TaskManager/ExportByTaskId", TestHost.Admin, "<EDiscoveryTasksTaskRequest><taskId>987655</taskId></EDiscoveryTasksTaskRequest>"));
        }

        /// <summary>
        /// PerformEDiscoveryRequest validates options in order: a missing options value, then a
        /// missing Name, then a client id that yields no properties.
        /// </summary>
        [Fact]
        public void ApprovalRequestIsCheckedAndNeedsAProjectOfTheRequester()
        {
            // Doubled braces are literal for string.Format. The options JSON holds Reviewers as a
            // string that itself contains JSON.
            const string req = "<EDiscoveryActionReq><operation>DELETE</operation><files>[{{\"datasourceId\":\"8701\",\"filePath\":\"/data/h1.txt\",\"loginName\":\"admin\"}}]</files><options>{0}</options></EDiscoveryActionReq>";
            Assert.Contains("Invalid action request", Fails("/TaskManager/PerformEDiscoveryRequest", TestHost.Admin, string.Format(req, "")));
            Assert.Contains("Invalid request details info: request name: []", Fails("/TaskManager/PerformEDiscoveryRequest", TestHost.Admin,
                string.Format(req, "{\"Reviewers\":\"[{\\\"id\\\":2,\\\"name\\\":\\\"reviewer\\\"}]\",\"ClientId\":8701}")));
            Assert.Contains("Failed to get client's properties for this clientId: 8701", Fails("/TaskManager/PerformEDiscoveryRequest", TestHost.Admin,
                string.Format(req, "{\"Name\":\"" + Unique("approval") + "\",\"Reviewers\":\"[{\\\"id\\\":2,\\\"name\\\":\\\"reviewer\\\"}]\",\"ClientId\":8701}")));
        }

        /// <summary>
        /// For ds 8901, the handler is 8902, the federated view 8903 and the federated datasource
        /// 8904. Deleting the task marks both views DELETE, removes the federated datasource and
        /// keeps the task's own datasource.
        /// </summary>
        [Fact]
        public void DeletingAReviewedTaskRemovesItsFederatedSearch()
        {
            int taskId = ReviewTask(8901, "[{\"contentid\":\"k1\"}]");
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/TaskManager/DeleteTask", "<EDiscoveryTasksTaskRequest><taskId>" + taskId + "</taskId></EDiscoveryTasksTaskRequest>"));
            Assert.Null(WebDbStore.Find("ediscoveryTask", "taskId", taskId));
            Assert.Equal(((int)DM2WebDB.sea.dbSearchHandler.SESearchViewStatusTypes.DELETE).ToString(), WebDbStore.Value("searchView", "Status", "SearchViewId", 8903));
            Assert.Equal(((int)DM2WebDB.sea.dbSearchHandler.SESearchViewStatusTypes.DELETE).ToString(), WebDbStore.Value("searchView", "Status", "SearchViewId", 8902));
            Assert.Null(WebDbStore.Find("datasource", "ci_id", 8904));
            Assert.NotNull(WebDbStore.Find("datasource", "ci_id", 8901));
        }
    }
}
