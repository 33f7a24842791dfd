/*
 * Runs the e-discovery project, inventory, data-source, browse, security and summary routes
 * through the test host, and checks both the XML replies and the rows left in WebDbStore. Most
 * tests seed rows with WebDbStore.Insert or Upsert, call a route with TestHost.Post, or with
 * TestHost.Send when a specific token is needed, and then read the store back to confirm side
 * effects. Several tests make a project with Create and take its id from the reply with Id. Crawls
 * and the service-user link finish in the background, so a few tests poll in bounded loops before
 * asserting. Ids in the 9xxx range are set per test so seeded rows do not collide.
 */
using System.Net.Http;
using System.Text.RegularExpressions;
using DM2WebDB;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The e-discovery project jobs (E1 to E11 in shared/jobs.md), called through the host's routes.</summary>
    [Collection("host")]
    public class EDiscoveryJobsTests
    {
        /// <summary>
        /// Builds a project (pseudo client) with two custodians under the given plan and returns
        /// the raw XML reply, success or error. Callers pass it to Id, or check it for an error
        /// message directly.
        /// </summary>
        private static string Create(string name, int planId)
        {
            // Seeds the plan's "Analytics Index Server Id" before the create call, using "3" for a
            // positive plan and "0" otherwise. Upsert lets the same plan id be used again without
            // duplicate rows. For example, Create("case-gamma", 0) stores "0", and the create call
            // then replies "AnalyticsIndexServerClientId is invalid for the planId 0". The "3" is
            // also the edgeDrive clientId that the first test expects.
            WebDbStore.Upsert("planProp", new object[] { "planId", planId, "name", "Analytics Index Server Id" }, "value", planId > 0 ? "3" : "0");
            return TestHost.Post("/EDiscoverySvc/CreateEdiscoveryClient", "<CreatePseudoClientRequest><clientInfo><plan><planId>" + planId
                + "</planId></plan><edgeDrivePseudoClientProperties><eDiscoveryInfo><numberOfCustodians>2</numberOfCustodians></eDiscoveryInfo></edgeDrivePseudoClientProperties></clientInfo><entity><clientName>"
                + name + "</clientName></entity></CreatePseudoClientRequest>");
        }

        /// <summary>
        /// Returns the first &lt;clientId&gt; number in a create reply. If the reply has none, the
        /// failed match gives an empty string, not an exception, so later calls send an empty id.
        /// </summary>
        private static string Id(string created)
        {
            return Regex.Match(created, "<clientId>(\\d+)</clientId>").Groups[1].Value;
        }

        /// <summary>
        /// Request body naming one project with detailedInfo set to true. It is used by the read,
        /// delete and _wpr property routes.
        /// </summary>
        private static string Client(string id) => "<EDiscoveryClientRequest><clientId>" + id + "</clientId><detailedInfo>true</detailedInfo></EDiscoveryClientRequest>";

        /// <summary>
        /// Two creates under one plan must get different ids, and each gets a service user named
        /// "EDiscoveryUser_" plus the project name. The properties of one project must not mention
        /// the other, and the list route must return both. The test also checks that a duplicate
        /// name and plan 0 are rejected.
        /// </summary>
        [Fact]
        public void CreateProjectMakesClientWithServiceUserAndReadsItBack()
        {
            string alpha = Id(Create("case-alpha", 901)), beta = Id(Create("case-beta", 901));
            Assert.NotEqual(alpha, beta);
            string userId = WebDbStore.Value("user", "userId", "userName", "EDiscoveryUser_case-alpha");
            Assert.NotNull(userId);
            // The edgeDrive row for the service user may appear after the create call returns. The
            // loop waits up to 50 × 100 ms, about five seconds, and the next assert fails if the
            // row never arrives.
            for (int i = 0; i < 50 && WebDbStore.Find("edgeDrive", "userId", userId) == null; i++)
                System.Threading.Thread.Sleep(100);
            // The edgeDrive row points at client "3", the value Create stored as the plan's
            // analytics index server id.
            Assert.Equal("3", WebDbStore.Value("edgeDrive", "clientId", "userId", userId));
            string props = TestHost.Post("/EDiscoverySvc/GetEDiscoveryClientProperties", Client(alpha));
            Assert.Contains("<clientName>case-alpha</clientName>", props);
            Assert.Contains("<plan><planId>901</planId></plan>", props);
            Assert.Contains("<userId>" + userId + "</userId><userName>EDiscoveryUser_case-alpha</userName>", props);
            Assert.DoesNotContain("case-beta", props);
            string all = TestHost.Post("/EDiscoverySvc/GetEDiscoveryClients", "<EDiscoveryClientRequest><subType>eDiscoveryClient</subType></EDiscoveryClientRequest>");
            Assert.Contains("case-alpha", all);
            Assert.Contains("case-beta", all);
            // Creating "case-alpha" a second time fails, because the name was already taken by the
            // first call.
            Assert.Contains("Error while creating client", Create("case-alpha", 901));
            Assert.Contains("AnalyticsIndexServerClientId is invalid for the planId 0", Create("case-gamma", 0));
            // A rejected create must leave no client row behind.
            Assert.Null(WebDbStore.Find("client", "name", "case-gamma"));
            // Seeds inventory data source 9703 with no metadata property so the next create can
            // name it as its inventory data source.
            Inventory(9703, "inv-bare", null);
            string omicron = Id(TestHost.Post("/EDiscoverySvc/CreateEdiscoveryClient", "<CreatePseudoClientRequest><clientInfo><plan><planId>901</planId>"
                + "</plan><edgeDrivePseudoClientProperties><eDiscoveryInfo><inventoryDataSource><seaDataSourceId>9703</seaDataSourceId></inventoryDataSource>"
                + "</eDiscoveryInfo></edgeDrivePseudoClientProperties></clientInfo><entity><clientName>case-omicron</clientName></entity>"
                + "</CreatePseudoClientRequest>"));
            string omicronProps = TestHost.Post("/EDiscoverySvc/GetEDiscoveryClientProperties", Client(omicron));
            // The project made with that inventory reports a federated data source carrying some
            // numeric id. The exact id is not checked.
            Assert.Matches("<federatedDataSource>.*<seaDataSourceId>\\d+</seaDataSourceId>", omicronProps);
        }

        /// <summary>
        /// The delete route refuses a non-owner and refuses a project that a task still references.
        /// An owner delete removes the client row and its own service user, and leaves other
        /// projects' users in place.
        /// </summary>
        [Fact]
        public void DeleteProjectOnlyByItsOwnerAndNotWhileATaskUsesIt()
        {
            string delta = Id(Create("case-delta", 902)), epsilon = Id(Create("case-epsilon", 902));
            // Sent under the reviewer token. The reply is read from the raw HttpResponseMessage,
            // where the refusal shows as errorCode 1006.
            HttpResponseMessage byReviewer = TestHost.Send("/EDiscoverySvc/EDiscoveryDeleteClient", "QSDK tok-reviewer-2", Client(delta));
            Assert.Contains("<errorCode>1006</errorCode>", byReviewer.Content.ReadAsStringAsync().Result);
            // Links the task to epsilon only through the clientId inside its xml. The refusal
            // message then quotes the task summary in brackets.
            WebDbStore.Insert("ediscoveryTask", "taskId", 9021, "name", "hold", "ownerId", 0, "xml", "<tasks><taskInfo><summary>Hold epsilon</summary><clientId>" + epsilon + "</clientId></taskInfo></tasks>");
            Assert.Contains("Project is used by Task[Hold epsilon]", TestHost.Post("/EDiscoverySvc/EDiscoveryDeleteClient", Client(epsilon)));
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/EDiscoverySvc/EDiscoveryDeleteClient", Client(delta)));
            Assert.Null(WebDbStore.Find("client", "id", delta));
            Assert.Null(WebDbStore.Find("user", "userName", "EDiscoveryUser_case-delta"));
            Assert.NotNull(WebDbStore.Find("user", "userName", "EDiscoveryUser_case-epsilon"));
            // Deleting the same id again finds no project and reports "is null for the client:"
            // followed by the id.
            Assert.Contains("is null for the client:" + delta, TestHost.Post("/EDiscoverySvc/EDiscoveryDeleteClient", Client(delta)));
        }

        /// <summary>
        /// SetEDiscoveryClientProperties that names only numberOfCustodians must keep the plan and
        /// the data sources saved earlier. The test also checks how unknown ids are reported by
        /// each route.
        /// </summary>
        [Fact]
        public void SetProjectPropertiesKeepsWhatItDoesNotName()
        {
            string zeta = Id(Create("case-zeta", 903));
            // SaveDatasourcesToClient replies <int>0</int> on success. This call sends no
            // operation type and stores federated source 7301 plus sources 7302 and 7303.
            Assert.Equal("<int>0</int>", TestHost.Post("/EDiscoverySvc/SaveDatasourcesToClient", "<SetEDiscoveryClientPropertiesRequest><eDiscoveryClientProp><eDiscoveryClient><clientId>" + zeta
                + "</clientId></eDiscoveryClient><eDiscoveryClientInfo><federatedDataSource><seaDataSourceId>7301</seaDataSourceId></federatedDataSource><dataSources><SEADataSourceEntity><seaDataSourceId>7302</seaDataSourceId></SEADataSourceEntity><SEADataSourceEntity><seaDataSourceId>7303</seaDataSourceId></SEADataSourceEntity></dataSources></eDiscoveryClientInfo></eDiscoveryClientProp></SetEDiscoveryClientPropertiesRequest>"));
            TestHost.Post("/EDiscoverySvc/SetEDiscoveryClientProperties", "<SetEDiscoveryClientPropertiesRequest><eDiscoveryClientProp><eDiscoveryClient><clientId>" + zeta
                + "</clientId></eDiscoveryClient><eDiscoveryClientInfo><numberOfCustodians>5</numberOfCustodians></eDiscoveryClientInfo></eDiscoveryClientProp></SetEDiscoveryClientPropertiesRequest>");
            string props = TestHost.Post("/EDiscoverySvc/GetEDiscoveryClientProperties", Client(zeta));
            Assert.Contains("<numberOfCustodians>5</numberOfCustodians>", props);
            Assert.Contains("<plan><planId>903</planId></plan>", props);
            // The Matches pattern requires the federated source 7301 to sit inside the
            // federatedDataSource element, and the next one requires 7302 to come before 7303.
            Assert.Matches("<federatedDataSource>.*<seaDataSourceId>7301</seaDataSourceId>", props);
            Assert.Matches("<seaDataSourceId>7302</seaDataSourceId>.*<seaDataSourceId>7303</seaDataSourceId>", props);
            // The _wpr variant is sent with the admin token. Client 0 is reported through the same
            // "is null for the client:" message as a deleted project.
            Assert.Contains("is null for the client:0", TestHost.Send("/EDiscoverySvc/GetEDiscoveryClientProperties_wpr", TestHost.Admin, Client("0")).Content.ReadAsStringAsync().Result);
            // For unknown client 99874 the save route returns <int>2</int> instead of an error
            // body.
            Assert.Equal("<int>2</int>", TestHost.Post("/EDiscoverySvc/SaveDatasourcesToClient", "<SetEDiscoveryClientPropertiesRequest><eDiscoveryClientProp><eDiscoveryClient><clientId>99874"
                + "</clientId></eDiscoveryClient><eDiscoveryClientInfo><numberOfCustodians>3</numberOfCustodians></eDiscoveryClientInfo></eDiscoveryClientProp></SetEDiscoveryClientPropertiesRequest>"));
            Assert.Contains("is null for the client:99874", TestHost.Send("/EDiscoverySvc/GetEDiscoveryClientProperties_wpr", TestHost.Admin, Client("99874")).Content.ReadAsStringAsync().Result);
            // For the same unknown client, the set route fails with HTTP 500 rather than an error
            // in the XML.
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, TestHost.Send("/EDiscoverySvc/SetEDiscoveryClientProperties", TestHost.Admin, "<SetEDiscoveryClientPropertiesRequest><eDiscoveryClientProp><eDiscoveryClient><clientId>99874"
                + "</clientId></eDiscoveryClient><eDiscoveryClientInfo><numberOfCustodians>3</numberOfCustodians></eDiscoveryClientInfo></eDiscoveryClientProp></SetEDiscoveryClientPropertiesRequest>").StatusCode);
        }

        /// <summary>
        /// BrowseAsset lists folders under a local path, cloud storage items of an instance, and
        /// SharePoint backup sets, each picked by datasourceType.
        /// </summary>
        [Fact]
        public void BrowseAssetListsTheFoldersOfAClientPath()
        {
            // A fresh temporary folder with a GUID name, so repeated runs never see earlier
            // entries.
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "edproj-browse-" + System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "beta"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "alpha"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(root, "note.txt"), "x");
            // Local function that browses root through the given client id. It closes over root,
            // so every call sees the same folder.
            string browse(int clientId) => TestHost.Post("/EDiscoverySvc/BrowseAsset", "<EDiscoveryBrowseReq><browseItem><clientID>" + clientId + "</clientID><path>" + root
                + "</path></browseItem><browseType>LOCAL</browseType><datasourceType>SE_CV_DS_TYPE_NTFS_FILE_SYSTEM</datasourceType></EDiscoveryBrowseReq>");
            string listed = browse(4);
            // Folders come back sorted by name. alpha precedes beta even though beta was created
            // first, and fullPath is root joined with "/". fileType 1 marks each entry as a
            // folder.
            Assert.Matches("<name>alpha</name><fullPath>" + root + "/alpha</fullPath><fileType>1</fileType>.*<name>beta</name>", listed);
            // Files such as note.txt are left out of a local browse.
            Assert.DoesNotContain("note.txt", listed);
            // An unknown client id gives "Client is deleted" instead of a listing.
            Assert.Contains("Client is deleted", browse(99871));
            System.IO.Directory.Delete(root, true);
            // Instance 9831 on client 4 refers, through proxyClientIds, to client 9832. The cloud
            // storage items are seeded under that client, not under client 4.
            WebDbStore.Insert("instance", "id", 9831, "clientId", 4, "instanceType", 2, "proxyClientIds", "9832");
            WebDbStore.Insert("cloudStorageItem", "clientId", 9832, "path", "/", "name", "contracts", "isFolder", 1, "size", 0);
            string cloud(int instanceId) => TestHost.Post("/EDiscoverySvc/BrowseAsset", "<EDiscoveryBrowseReq><browseItem><clientID>4</clientID><path>/</path><apps><instanceId>" + instanceId
                + "</instanceId><instanceType>2</instanceType></apps></browseItem><browseType>LOCAL</browseType><datasourceType>SE_CV_DS_TYPE_CLOUD_STORAGE</datasourceType></EDiscoveryBrowseReq>");
            // Browsing by instance 9831 returns the instance id and the "contracts" folder at
            // "/contracts", found through the proxy client.
            Assert.Matches("<instanceId>9831</instanceId>.*<name>contracts</name><fullPath>/contracts</fullPath><fileType>1</fileType>", cloud(9831));
            // An instance id with no stored row is named in the error.
            Assert.Contains("No valid properties for instanceId: [9839]", cloud(9839));
            // A subclient on client 4 carrying backup-set fields. The SharePoint browse below must
            // return its backupsetId and backupsetName.
            WebDbStore.Insert("subclient", "clientId", 4, "name", "sp-9836", "appTypeId", 78, "backupSetId", 9836, "backupSetName", "sp-set-9836",
                "instanceId", 9837, "sharepointBackupSetType", "SHAREPOINT_BACKUPSET_EXCHANGEMESSAGES");
            string sharepoint = TestHost.Post("/EDiscoverySvc/BrowseAsset", "<EDiscoveryBrowseReq><browseItem><clientID>4</clientID><path>/</path></browseItem>"
                + "<browseType>LOCAL</browseType><datasourceType>SE_CV_DS_TYPE_SHAREPOINT</datasourceType></EDiscoveryBrowseReq>");
            Assert.Contains("<backupsetId>9836</backupsetId><backupsetName>sp-set-9836</backupsetName>", sharepoint);
        }

        /// <summary>
        /// Sharing a project with user 2 writes two association rows: one on the project and one on
        /// the plan from Create. Any entity type other than a client is refused.
        /// </summary>
        [Fact]
        public void EditSecuritySharesTheProjectWithDataProtectionAndItsPlanForView()
        {
            string eta = Id(Create("case-eta", 904));
            // Local function that shares eta with userId 2 and permissionId 2 under the given
            // _type_. It returns the XML reply.
            string share(string type) => TestHost.Post("/EDiscoverySvc/EditSecurity", "<EDiscoverySecurityRequest><security><entityAssociated><entity><GenericEntity><_type_>" + type + "</_type_><clientId>" + eta
                + "</clientId></GenericEntity></entity></entityAssociated><securityAssociations><associations><SecurityAssociationForEntity><userOrGroup><GenericEntity><userId>2</userId></GenericEntity></userOrGroup>"
                + "<properties><categoryPermission><categoriesPermissionList><GenericEntity><permissionId>2</permissionId></GenericEntity></categoriesPermissionList></categoryPermission></properties>"
                + "</SecurityAssociationForEntity></associations></securityAssociations></security></EDiscoverySecurityRequest>");
            Assert.Contains("<errorCode>0</errorCode>", share("EntityType_CLIENT"));
            // The stored permissions are "2;5;6", not just the requested 2, so the route adds
            // permissions beyond the ones asked for.
            Assert.Equal("2;5;6", WebDbStore.Value("association", "permissions", "userId", 2, "entityType", 3, "entityId", eta));
            // A second row is keyed by the plan id 904, passed to Create above, and holds roleId
            // 3.
            Assert.Equal("3", WebDbStore.Value("association", "roleId", "userId", 2, "entityType", 194, "entityId", 904));
            Assert.Contains("Invalid entityType passed.", share("EntityType_USER"));
        }

        /// <summary>
        /// The case-manager summary is computed only from the request body; no project is created.
        /// </summary>
        [Fact]
        public void CaseManagerSummaryAddsCustodiansAndTheMetricsOfEachBackupSet()
        {
            // The metrics XML is escaped because it travels as text inside <metrics>.
            string metrics(int items, int size) => System.Security.SecurityElement.Escape("<CaseManagerMetrics><numberOfItems>" + items + "</numberOfItems><sizeOfItems>" + size + "</sizeOfItems></CaseManagerMetrics>");
            string resp = TestHost.Post("/EDiscoverySvc/getCaseManagerSummary", "<EDiscoverySummaryRequest><summaryType>CASE_MANAGER</summaryType><caseManagerList><eDiscoveryClientProp>"
                + "<EDiscoveryClientProperties><eDiscoveryClientInfo><numberOfCustodians>2</numberOfCustodians></eDiscoveryClientInfo><metricsBackupSetList><MetricsBackupSet><metrics>" + metrics(10, 1000)
                + "</metrics></MetricsBackupSet><MetricsBackupSet><metrics></metrics></MetricsBackupSet></metricsBackupSetList></EDiscoveryClientProperties>"
                + "<EDiscoveryClientProperties><eDiscoveryClientInfo><numberOfCustodians>3</numberOfCustodians></eDiscoveryClientInfo><metricsBackupSetList><MetricsBackupSet><metrics>" + metrics(5, 250)
                + "</metrics></MetricsBackupSet></metricsBackupSetList></EDiscoveryClientProperties></eDiscoveryClientProp></caseManagerList></EDiscoverySummaryRequest>");
            // Worked sums: two project entries give totalCount 2, custodians 2 + 3 = 5, items 10 +
            // 5 = 15 reported as totalEmails, and sizes 1000 + 250 = 1250. The empty metrics block
            // adds nothing.
            Assert.Contains("<totalCount>2</totalCount>", resp);
            Assert.Contains("<totalCustodians>5</totalCustodians>", resp);
            Assert.Contains("<totalEmails>15</totalEmails>", resp);
            Assert.Contains("<totalSizeOfFiles>1250</totalSizeOfFiles>", resp);
        }

        /// <summary>
        /// The request-manager summary counts tasks of type "request" by their progress value. New
        /// and open are counted separately, and "action" tasks are not counted.
        /// </summary>
        [Fact]
        public void RequestManagerCountsTheUsersNewAndOpenRequestsLeavingActionsOut()
        {
            // Reads the REQUEST_MANAGER summary under the reviewer token.
            string summary() => TestHost.Send("/EDiscoverySvc/getEDiscoverySummary", "QSDK tok-reviewer-2", "<EDiscoverySummaryRequest><summaryType>REQUEST_MANAGER</summaryType></EDiscoverySummaryRequest>").Content.ReadAsStringAsync().Result;
            // Parses the first number in the named element. int.Parse throws if the element is
            // missing, because the failed match yields an empty string.
            int count(string resp, string field) => int.Parse(Regex.Match(resp, "<" + field + ">(\\d+)</" + field + ">").Groups[1].Value);
            // The counts are taken before and after the inserts, and only the differences are
            // asserted, so tasks left by other tests do not change the result.
            string before = summary();
            // Inserts a task owned by ownerId 2 whose xml holds a progress attribute and a type
            // attribute.
            void task(int id, string progress, string type) => WebDbStore.Insert("ediscoveryTask", "taskId", id, "ownerId", 2, "xml", "<tasks><taskInfo><taskId>" + id + "</taskId><summary>request " + id
                + "</summary></taskInfo><taskProps><ProfileTaskProp><attrName>progress</attrName><attrVal>" + progress + "</attrVal></ProfileTaskProp><ProfileTaskProp><attrName>type</attrName><attrVal>" + type + "</attrVal></ProfileTaskProp></taskProps></tasks>");
            task(9601, "eNew", "request");
            task(9602, "eRunning", "request");
            task(9603, "ePended", "request");
            task(9604, "eNew", "action");
            string after = summary();
            // Worked deltas: the three request tasks raise totalCount by 3 and the action task
            // does not. eNew (9601) is new, while eRunning (9602) and ePended (9603) make two open
            // requests.
            Assert.Equal(3, count(after, "totalCount") - count(before, "totalCount"));
            Assert.Equal(1, count(after, "totalNewRequests") - count(before, "totalNewRequests"));
            Assert.Equal(2, count(after, "totalOpenRequests") - count(before, "totalOpenRequests"));
            // The OpenRequests list must hold exactly the running and pended requests, not the new
            // one or the action.
            string open = TestHost.Send("/EDiscoverySvc/getRequestList", "QSDK tok-reviewer-2", "<EDiscoverySummaryRequest><statusType>OpenRequests</statusType></EDiscoverySummaryRequest>").Content.ReadAsStringAsync().Result;
            Assert.Contains("request 9602", open);
            Assert.Contains("request 9603", open);
            Assert.DoesNotContain("request 9601", open);
            Assert.DoesNotContain("request 9604", open);
            // An unknown summaryType returns an empty ActivateSummaryResponse instead of an error.
            Assert.Equal("<ActivateSummaryResponse />", TestHost.Post("/EDiscoverySvc/getEDiscoverySummary", "<EDiscoverySummaryRequest><summaryType>NO_SUCH_SUMMARY</summaryType></EDiscoverySummaryRequest>"));
        }

        /// <summary>
        /// The client tree groups a file server's data sources and attaches plan and subclient
        /// details from their properties.
        /// </summary>
        [Fact]
        public void ClientTreeGroupsTheDataSourcesOfEachFileServerWithTheirPlanNames()
        {
            WebDbStore.Insert("client", "id", 9701, "name", "fs-tree", "hostName", "fs-tree.example.com");
            WebDbStore.Insert("subclient", "id", 9711, "clientId", 9701, "name", "docs", "content", "/srv/docs");
            // Stores plan 9721 as serialized PlanInfo XML, so its plan name "fso-plan" can be
            // found from the plan id.
            WebDbStore.Insert("plan", "planId", 9721, "xml", WebDbStore.ToXml(new ApiMsg.PlanInfo { summary = new ApiMsg.PlanSummary { plan = new CvEntitiesMsg.PlanEntity { planId = 9721, planName = "fso-plan" } } }));
            WebDbStore.Insert("datasource", "ci_id", 9731, "ci_name", "fs-tree-docs", "actual_core_name", "fs-tree-docs", "displayName", "Docs", "ClientId", 9701, "subclient_type", "SE_CV_DS_TYPE_NTFS_FILE_SYSTEM");
            WebDbStore.Insert("datasource", "ci_id", 9732, "ci_name", "fs-tree-home", "actual_core_name", "fs-tree-home", "displayName", "Home", "ClientId", 9701, "subclient_type", "SE_CV_DS_TYPE_NTFS_FILE_SYSTEM");
            // Data source 9731 gets a subclient link and a known plan. Data source 9732 gets only
            // plan id 9799, which has no plan row.
            WebDbStore.Insert("datasourceProp", "datasourceId", 9731, "name", "subclientid", "value", "9711");
            WebDbStore.Insert("datasourceProp", "datasourceId", 9731, "name", "dcplanid", "value", "9721");
            WebDbStore.Insert("datasourceProp", "datasourceId", 9732, "name", "dcplanid", "value", "9799");
            string tree = TestHost.Post("/EDiscoverySvc/GetEdiscoveryClientDetails", "<EDiscoveryClientRequest><clientId>9701</clientId></EDiscoveryClientRequest>");
            Assert.Contains("<totalClientCount>1</totalClientCount><totalDsCount>2</totalDsCount>", tree);
            Assert.Contains("<clientName>fs-tree</clientName>", tree);
            // For 9731 the tree shows the plan name, the subclient name "docs" and the subclient
            // content "/srv/docs" as its path.
            Assert.Matches("<name>planName</name><value>fso-plan</value>.*<name>subclientName</name><value>docs</value>.*<seaDataSourceId>9731</seaDataSourceId></dsEntity><path>/srv/docs</path>", tree);
            // For 9799 only the planId is shown. The Single check on "planName" confirms that an
            // unknown plan gets no name entry.
            Assert.Matches("<name>planId</name><value>9799</value></NameValueMap><NameValueMap><name>subclientid</name>.*<seaDataSourceId>9732</seaDataSourceId>", tree);
            Assert.Single(Regex.Matches(tree, "planName"));
            Assert.Contains("<value>fs-tree.example.com</value>", tree);
            // Client id 0 is rejected with a message that repeats the id in brackets.
            Assert.Contains("Invalid client Id passed [0].", TestHost.Post("/EDiscoverySvc/GetEdiscoveryClientDetails", "<EDiscoveryClientRequest><clientId>0</clientId></EDiscoveryClientRequest>"));
            WebDbStore.Insert("clientGroupMember", "clientGroupId", 9702, "clientId", 9701);
            string group(int id) => TestHost.Post("/EDiscoverySvc/GetEdiscoveryClientGroupDetails", "<EDiscoveryClientRequest><clientGroupId>" + id + "</clientGroupId></EDiscoveryClientRequest>");
            Assert.Contains("<clientName>fs-tree</clientName>", group(9702));
            // The group route takes 9701 as a group id. Since 9701 is a client, not a group,
            // nothing comes back.
            Assert.DoesNotContain("fs-tree", group(9701));
            // The client list filters by data source type and by name.
            Assert.Contains("<clientName>fs-tree</clientName>", TestHost.Post("/EDiscoverySvc/GetEdiscoveryClients", "<EDiscoveryClientRequest><datasourceType>SE_CV_DS_TYPE_NTFS_FILE_SYSTEM</datasourceType><nameFilter>fs-tree</nameFilter></EDiscoveryClientRequest>"));
        }

        /// <summary>
        /// Deleting one data source from a project removes only that source. The other source, the
        /// plan and the custodian count stay, and the deleted source's own datasource row is gone.
        /// </summary>
        [Fact]
        public void DeleteDataSourceTakesItOffItsProjectOnly()
        {
            string theta = Id(Create("case-theta", 905));
            foreach (int ds in new[] { 9741, 9742 })
                WebDbStore.Insert("datasource", "ci_id", ds, "ci_name", "theta-" + ds, "actual_core_name", "theta-" + ds, "ClientId", 4, "CoreId", 1, "cloud_id", 1, "dsTypeId", (int)DM2ContentIndexingMsg.SEDSType.FS, "subclient_type", "SE_CV_DS_TYPE_NTFS_FILE_SYSTEM");
            // Two separate OP_ADD saves. The second adds 9742 without dropping 9741, which the
            // asserts after the delete depend on.
            TestHost.Post("/EDiscoverySvc/SaveDatasourcesToClient", "<SetEDiscoveryClientPropertiesRequest><eDiscoveryClientProp><eDiscoveryClient><clientId>" + theta
                + "</clientId></eDiscoveryClient><eDiscoveryClientInfo><dataSourcesOperationType>OP_ADD</dataSourcesOperationType><dataSources><SEADataSourceEntity><seaDataSourceId>9741</seaDataSourceId></SEADataSourceEntity></dataSources></eDiscoveryClientInfo></eDiscoveryClientProp></SetEDiscoveryClientPropertiesRequest>");
            TestHost.Post("/EDiscoverySvc/SaveDatasourcesToClient", "<SetEDiscoveryClientPropertiesRequest><eDiscoveryClientProp><eDiscoveryClient><clientId>" + theta
                + "</clientId></eDiscoveryClient><eDiscoveryClientInfo><dataSourcesOperationType>OP_ADD</dataSourcesOperationType><dataSources><SEADataSourceEntity><seaDataSourceId>9742</seaDataSourceId></SEADataSourceEntity></dataSources></eDiscoveryClientInfo></eDiscoveryClientProp></SetEDiscoveryClientPropertiesRequest>");
            string deleted = TestHost.Post("/EDiscoverySvc/DeleteEDiscoveryDatasource", "<EDiscoveryDatasourceRequest><clientId>" + theta + "</clientId><datasourceId>9741</datasourceId></EDiscoveryDatasourceRequest>");
            Assert.Contains("<errorCode>0</errorCode>", deleted);
            string props = TestHost.Post("/EDiscoverySvc/GetEDiscoveryClientProperties", Client(theta));
            Assert.DoesNotContain("<seaDataSourceId>9741</seaDataSourceId>", props);
            Assert.Contains("<seaDataSourceId>9742</seaDataSourceId>", props);
            Assert.Contains("<plan><planId>905</planId></plan><", props);
            Assert.Contains("<numberOfCustodians>2</numberOfCustodians>", props);
            Assert.Null(WebDbStore.Find("datasource", "ci_id", 9741));
        }

        /// <summary>
        /// Seeds an inventory as a datasource row of type eDiscovery_Inventory on client 3. The
        /// JSON metadata is stored as the "ediscoveryproperty" property only when it is not null.
        /// </summary>
        private static void Inventory(int id, string name, string metadata)
        {
            WebDbStore.Insert("datasource", "ci_id", id, "ci_name", name, "actual_core_name", name, "ClientId", 3, "CoreId", 1, "cloud_id", 1, "dsTypeId", (int)DM2ContentIndexingMsg.SEDSType.eDiscovery_Inventory, "subclient_type", "eDiscovery_Inventory");
            if (metadata != null)
                WebDbStore.Insert("datasourceProp", "datasourceId", id, "name", "ediscoveryproperty", "value", metadata);
        }

        /// <summary>
        /// Inventories are listed only when they carry metadata. Details come from their associated
        /// data sources, and deleting one is refused while usedByClients names a project.
        /// </summary>
        [Fact]
        public void InventoriesListWithTheirAssetsAndAreNotDeletedWhileAProjectUsesThem()
        {
            string iota = Id(Create("case-iota", 906));
            Inventory(9751, "inv-free", "{\"cloudId\":1,\"associatedDatasource\":[{\"datasourceId\":9753,\"givenName\":\"hr-share\",\"type\":\"EntityType_CLIENT\"}]}");
            // usedByClients holds iota's numeric id. The delete refusal turns it back into the
            // project name "case-iota".
            Inventory(9752, "inv-used", "{\"cloudId\":1,\"associatedDatasource\":[],\"usedByClients\":[" + iota + "]}");
            Inventory(9754, "inv-no-metadata", null);
            string list = TestHost.Post("/EDiscoverySvc/ListInventories", "<EDiscoveryInventoryRequest />");
            Assert.Contains("<inventoryId>9751</inventoryId><inventoryName>inv-free</inventoryName>", list);
            Assert.Contains("<inventoryId>9752</inventoryId><inventoryName>inv-used</inventoryName>", list);
            // The inventory without metadata is not listed at all.
            Assert.DoesNotContain("inv-no-metadata", list);
            string inventory(string verb, int id) => TestHost.Post("/EDiscoverySvc/" + verb, "<EDiscoveryInventoryRequest><inventoryId>" + id + "</inventoryId></EDiscoveryInventoryRequest>");
            // Details map givenName to name, the EntityType_CLIENT type to CLIENT, and
            // datasourceId to assetId.
            Assert.Contains("<name>hr-share</name><type>CLIENT</type><assetId>9753</assetId>", inventory("InventoryDetails", 9751));
            Assert.Contains("Invalid request passed", inventory("InventoryDetails", 0));
            Assert.Contains("Inventory is getting used by the client[case-iota]", inventory("DeleteInventory", 9752));
            // The refused delete leaves the datasource row in place.
            Assert.NotNull(WebDbStore.Find("datasource", "ci_id", 9752));
            Assert.Contains("<errorCode>0</errorCode>", inventory("DeleteInventory", 9751));
            Assert.Null(WebDbStore.Find("datasource", "ci_id", 9751));
            // Metadata with no associatedDatasource key still deletes with errorCode 0.
            Inventory(9755, "inv-no-assets", "{\"cloudId\":1}");
            Assert.Contains("<errorCode>0</errorCode>", inventory("DeleteInventory", 9755));
            Assert.Null(WebDbStore.Find("datasource", "ci_id", 9755));
        }

        /// <summary>
        /// The crawl route chooses what to run from the data source's stored subclient_type.
        /// Missing data sources are reported differently depending on the request type.
        /// </summary>
        [Fact]
        public void CrawlPicksTheJobServiceByTheStoredDataSourceType()
        {
            WebDbStore.Insert("datasource", "ci_id", 9761, "ci_name", "kappa-mail", "actual_core_name", "kappa-mail", "ClientId", 3, "CoreId", 1, "cloud_id", 1, "dsTypeId", 5, "subclient_type", "DSEXCHANGEMBX");
            string crawl(int type, int ds) => TestHost.Post("/EDiscoverySvc/EDiscoveryCrawl", "<EDiscoveryDatasourceRequest><type>" + type + "</type><datasourceId>" + ds + "</datasourceId></EDiscoveryDatasourceRequest>");
            // A stored type of DSEXCHANGEMBX is named in the "not supported" reply.
            Assert.Contains("This datasource type [DSEXCHANGEMBX] is not supported", crawl(1, 9761));
            // For missing data source 9769, type 1 reports a failed upgrade, while type 0 below
            // reports a permission problem.
            Assert.Contains("Failed to perform Data source upgrade for [9769]", crawl(1, 9769));
            Assert.Contains("User may not have permission on this datasource", crawl(0, 9769));
            // The status route names both the missing id and user id 1 in its error.
            Assert.Contains("Couldn't fetch Datasource information for id 9769 and userid 1", TestHost.Post("/EDiscoverySvc/EDiscoveryStatus", "<EDiscoveryDatasourceRequest><datasourceId>9769</datasourceId></EDiscoveryDatasourceRequest>"));
        }

        /// <summary>
        /// The stats route lists a project's data sources, filters them by display name and pages
        /// the result. totalCount counts matches before paging.
        /// </summary>
        [Fact]
        public void DataSourceStatsPageAndFilterTheProjectsDataSourcesByDisplayName()
        {
            string lambda = Id(Create("case-lambda", 907));
            string[] names = { "Finance", "Legal", "Finance archive" };
            for (int i = 0; i < 3; i++)
            {
                // Each data source gets its own CoreId from 9771 to 9773 and is added to the
                // project with OP_ADD.
                WebDbStore.Insert("datasource", "ci_id", 9771 + i, "ci_name", "lambda-" + i, "actual_core_name", "lambda-" + i, "displayName", names[i], "ClientId", 4, "CoreId", 9771 + i, "cloud_id", 1, "dsTypeId", (int)DM2ContentIndexingMsg.SEDSType.FS, "subclient_type", "SE_CV_DS_TYPE_NTFS_FILE_SYSTEM");
                TestHost.Post("/EDiscoverySvc/SaveDatasourcesToClient", "<SetEDiscoveryClientPropertiesRequest><eDiscoveryClientProp><eDiscoveryClient><clientId>" + lambda
                    + "</clientId></eDiscoveryClient><eDiscoveryClientInfo><dataSourcesOperationType>OP_ADD</dataSourcesOperationType><dataSources><SEADataSourceEntity><seaDataSourceId>" + (9771 + i)
                    + "</seaDataSourceId></SEADataSourceEntity></dataSources></eDiscoveryClientInfo></eDiscoveryClientProp></SetEDiscoveryClientPropertiesRequest>");
            }
            string stats(int start, int count, string search) => TestHost.Post("/EDiscoverySvc/GetEDiscoveryDatasourceStats", "<EDiscoveryDatasourceRequest><id>" + lambda + "</id><type>1</type><start>" + start
                + "</start><count>" + count + "</count><search>" + search + "</search></EDiscoveryDatasourceRequest>");
            // start 0 with count 0 returns all three entries.
            Assert.Equal(3, Regex.Matches(stats(0, 0, ""), "<SECollectionInfo>").Count);
            string finance = stats(0, 0, "finance");
            // The search "finance" matches "Finance" and "Finance archive" regardless of case,
            // giving totalCount 2 without Legal.
            Assert.Contains("<totalCount>2</totalCount>", finance);
            Assert.DoesNotContain("Legal", finance);
            // start 1 with count 1 returns one entry, while totalCount stays 3.
            string page = stats(1, 1, "");
            Assert.Contains("<totalCount>3</totalCount>", page);
            Assert.Single(Regex.Matches(page, "<SECollectionInfo>"));
            // An unknown project id gives the "is null for the client:" reply.
            Assert.Contains("is null for the client:99773", TestHost.Post("/EDiscoverySvc/GetEDiscoveryDatasourceStats", "<EDiscoveryDatasourceRequest><id>99773</id><type>1</type></EDiscoveryDatasourceRequest>"));
        }

        /// <summary>
        /// With appType 1, sharing a client needs permission to change security. A successful share
        /// adds rows for the client, for the plan named by its data source's dcplanid, and for that
        /// data source.
        /// </summary>
        [Fact]
        public void SharingAProjectOfDataGovernanceNeedsShareAndCoversItsPlansAndDataSources()
        {
            WebDbStore.Insert("client", "id", 9781, "name", "fs-share", "hostName", "fs-share.example.com");
            WebDbStore.Insert("datasource", "ci_id", 9782, "ci_name", "fs-share-docs", "actual_core_name", "fs-share-docs", "displayName", "Docs", "ClientId", 9781, "CoreId", 1, "cloud_id", 1, "dsTypeId", (int)DM2ContentIndexingMsg.SEDSType.FS, "subclient_type", "SE_CV_DS_TYPE_NTFS_FILE_SYSTEM");
            WebDbStore.Insert("datasourceProp", "datasourceId", 9782, "name", "dcplanid", "value", "9783");
            string share(string token) => TestHost.Send("/EDiscoverySvc/EditSecurity", token, "<EDiscoverySecurityRequest><appType>1</appType><security><entityAssociated><entity><GenericEntity><_type_>EntityType_CLIENT</_type_><clientId>9781</clientId></GenericEntity></entity></entityAssociated>"
                + "<securityAssociations><associations><SecurityAssociationForEntity><userOrGroup><GenericEntity><userGroupId>3</userGroupId></GenericEntity></userOrGroup><properties><categoryPermission><categoriesPermissionList>"
                + "<GenericEntity><permissionId>2</permissionId></GenericEntity></categoriesPermissionList></categoryPermission></properties></SecurityAssociationForEntity></associations></securityAssociations></security></EDiscoverySecurityRequest>").Content.ReadAsStringAsync().Result;
            // The reviewer token is refused, and the association check below confirms nothing was
            // written.
            Assert.Contains("User doesnot have permission to change security", share("QSDK tok-reviewer-2"));
            Assert.Null(WebDbStore.Find("association", "groupId", 3, "entityType", 3, "entityId", 9781));
            // Removing every "<errorCode>0</errorCode>" first means any remaining errorCode
            // element, of any other value, fails the admin share.
            Assert.DoesNotContain("<errorCode>", share(TestHost.Admin).Replace("<errorCode>0</errorCode>", ""));
            // Here the stored permissions are "2;3", while the project share in the earlier test
            // stored "2;5;6".
            Assert.Equal("2;3", WebDbStore.Value("association", "permissions", "groupId", 3, "entityType", 3, "entityId", 9781));
            // The plan row is keyed by 9783, the dcplanid of data source 9782, and the next assert
            // checks a row keyed by the data source id 9782.
            Assert.Equal("3", WebDbStore.Value("association", "roleId", "groupId", 3, "entityType", 194, "entityId", 9783));
            Assert.NotNull(WebDbStore.Find("association", "groupId", 3, "entityType", 132, "entityId", 9782));
        }

        /// <summary>
        /// Removing an asset deletes its datasource row and drops it from the inventory's details.
        /// The other asset stays listed.
        /// </summary>
        [Fact]
        public void RemoveAssetsDeletesTheirDataSourcesAndKeepsTheOthersInTheInventory()
        {
            Inventory(9791, "inv-assets", "{\"cloudId\":1,\"associatedDatasource\":[{\"datasourceId\":9792,\"givenName\":\"share-a\"},{\"datasourceId\":9793,\"givenName\":\"share-b\"}]}");
            foreach (int ds in new[] { 9792, 9793 })
                WebDbStore.Insert("datasource", "ci_id", ds, "ci_name", "asset-" + ds, "actual_core_name", "asset-" + ds, "ClientId", 3, "CoreId", 1, "cloud_id", 1, "dsTypeId", (int)DM2ContentIndexingMsg.SEDSType.FS, "subclient_type", "SE_CV_DS_TYPE_NTFS_FILE_SYSTEM");
            // The inventory id is sent twice, at the top of the request and inside the inner
            // request element.
            string remove(string assets) => TestHost.Post("/EDiscoverySvc/RemoveAssets", "<EDiscoveryInventoryRequest><inventoryId>9791</inventoryId><request><inventoryId>9791</inventoryId>" + assets + "</request></EDiscoveryInventoryRequest>");
            Assert.Contains("<errorCode>0</errorCode>", remove("<assets><InventoryAsset><assetId>9792</assetId></InventoryAsset></assets>"));
            Assert.Null(WebDbStore.Find("datasource", "ci_id", 9792));
            Assert.NotNull(WebDbStore.Find("datasource", "ci_id", 9793));
            string details = TestHost.Post("/EDiscoverySvc/InventoryDetails", "<EDiscoveryInventoryRequest><inventoryId>9791</inventoryId></EDiscoveryInventoryRequest>");
            Assert.Contains("<name>share-b</name>", details);
            Assert.DoesNotContain("share-a", details);
            // Removing an asset id the inventory does not hold is not checked for its reply. The
            // asserts after it show the remaining asset and details are unchanged.
            remove("<assets><InventoryAsset><assetId>9799</assetId></InventoryAsset></assets>");
            Assert.NotNull(WebDbStore.Find("datasource", "ci_id", 9793));
            Assert.Contains("<name>share-b</name>", TestHost.Post("/EDiscoverySvc/InventoryDetails", "<EDiscoveryInventoryRequest><inventoryId>9791</inventoryId></EDiscoveryInventoryRequest>"));
        }
    
        /// <summary>
        /// Registers an analytics cloud whose index server URL and port are the in-process index
        /// server's, with a "Data Analytics" role whose id equals the cloud id. The engine info
        /// refresh comes last, after all four rows are in the store.
        /// </summary>
        private static void AnalyticsCloud(int cloud)
        {
            WebDbStore.Insert("indexServer", "cloudId", cloud, "clientId", cloud, "clientName", "indexserver", "hostName", "127.0.0.1", "engineName", "inventory" + cloud, "role", "Data Analytics",
                "url", "http://127.0.0.1:" + com.pelvevel.biz.host.Program.IndexServer.Port, "version", "11.36", "port", com.pelvevel.biz.host.Program.IndexServer.Port, "engineType", 1, "status", "e_OperationStatus_Success");
            WebDbStore.Insert("cloud", "cloudId", cloud, "name", "inventory" + cloud, "pseudoClientId", 3, "status", "e_OperationStatus_Success");
            WebDbStore.Insert("roleMaster", "roleId", cloud, "roleName", "Data Analytics", "roleVersion", "Data Analytics 1.0", "hidden", 0);
            WebDbStore.Insert("cloudRole", "cloudId", cloud, "roleId", cloud);
            com.pelvevel.biz.common.AnalyticsEngineImpl.RefreshEngineInfo(com.pelvevel.biz.common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.STANDALONE_CONFIGRATION);
        }

        // The documents the inventory's crawl (started by its creation, in the background) posted to the asset's data source.
        private static System.Collections.Generic.List<Newtonsoft.Json.Linq.JObject> Crawled(string asset)
        {
            // Holds the last core found. The loop condition keeps looking until that core has at
            // least one document.
            IndexServerStandIn.SolrCore core;
            // Looks up the core through the data source named asset, using an empty name when no
            // such row exists yet. It polls up to 100 × 100 ms, about ten seconds.
            for (int waited = 0; !((core = com.pelvevel.biz.host.Program.IndexServer.GetCore(WebDbStore.Value("datasource", "actual_core_name", "ci_name", asset) ?? "", false))?.Count > 0) && waited < 100; waited++)
                System.Threading.Thread.Sleep(100);
            // Reached either when documents arrived or when the wait ran out, and the snapshot of
            // the last core found is returned.
            return core.Snapshot();
        }

        /// <summary>
        /// An inventory made with CreateInventoryV2 is listed, detailed, edited, refused under its
        /// name again, and deleted. The older CreateInventory route and GetSupportedServers are
        /// checked afterwards.
        /// </summary>
        [Fact]
        public void CreatedInventoryIsListedDetailedAndDeleted()
        {
            AnalyticsCloud(9801);
            string created = TestHost.Post("/EDiscoverySvc/CreateInventoryV2", "<InventoryInfo><inventoryName>inv-created-9801</inventoryName><noDefaultSchedule>true</noDefaultSchedule><analyticsEngineCloud><cloudId>9801</cloudId><cloudDisplayName>inventory9801</cloudDisplayName></analyticsEngineCloud></InventoryInfo>");
            string inv = Regex.Match(created, "<inventoryId>(\\d+)</inventoryId>").Groups[1].Value;
            string ask(string verb) => TestHost.Post("/EDiscoverySvc/" + verb, "<EDiscoveryInventoryRequest><inventoryId>" + inv + "</inventoryId></EDiscoveryInventoryRequest>");
            Assert.Contains("<errorCode>0</errorCode>", created);
            // The listed name is "invcreated9801", the requested "inv-created-9801" without
            // hyphens. The details below use it to name the client and user data sources.
            Assert.Contains("<inventoryId>" + inv + "</inventoryId><inventoryName>invcreated9801</inventoryName>", ask("ListInventories"));
            string details = ask("InventoryDetails");
            Assert.Contains("<name>eDiscoveryClient_invcreated9801</name>", details);
            Assert.Contains("<name>eDiscoveryUsers_invcreated9801</name>", details);
            Assert.Contains("<cloudId>9801</cloudId><cloudDisplayName>inventory9801</cloudDisplayName>", details);
            // The background crawl fills the client data source with a file server document for
            // client 4, and the users data source with the admin user in "master".
            Assert.Contains(Crawled("eDiscoveryClient_invcreated9801"), d => (string)d["Name"] == "fileserver1" && (string)d["ClientId"] == "4");
            Assert.Contains(Crawled("eDiscoveryUsers_invcreated9801"), d => (string)d["LoginName"] == "admin" && (string)d["UserGroups"] == "master");
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/EDiscoverySvc/EditInventory", "<InventoryInfo><inventoryId>" + inv + "</inventoryId><inventoryName>inv-created-9801</inventoryName><followScheduleCrawl>true</followScheduleCrawl>"
                + "<assets><InventoryAsset><name>host-9801</name><type>EntityType_DATASOURCE</type><propertyValues><nameValues><NameValueMap><name>dNSHostName</name><value>host-9801</value></NameValueMap></nameValues></propertyValues></InventoryAsset></assets></InventoryInfo>"));
            // The duplicate check uses the name as requested, hyphens included.
            Assert.Contains("Inventory [inv-created-9801] already exists.", TestHost.Post("/EDiscoverySvc/CreateInventoryV2", "<InventoryInfo><inventoryName>inv-created-9801</inventoryName><noDefaultSchedule>true</noDefaultSchedule><analyticsEngineCloud><cloudId>9801</cloudId></analyticsEngineCloud></InventoryInfo>"));
            Assert.Contains("<errorCode>0</errorCode>", ask("DeleteInventory"));
            // The inventory id doubles as the datasource ci_id, so the delete removes that row.
            Assert.Null(WebDbStore.Find("datasource", "ci_id", inv));
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/EDiscoverySvc/CreateInventory", "<InventoryInfo><inventoryName>inv-v1-9801</inventoryName><analyticsEngineCloud><cloudId>9801</cloudId></analyticsEngineCloud></InventoryInfo>"));
            // The older route's crawl fills a data source named just "eDiscoveryClient", with no
            // suffix.
            Assert.Contains(Crawled("eDiscoveryClient"), d => (string)d["Name"] == "fileserver1" && (string)d["ClientId"] == "4");
            Assert.Contains("\"handlerName\":\"GetFileServers\"", ask("GetSupportedServers"));
            // GetSupportedServers returns JSON containing the handler name and a Solr filter query
            // on r_appTypeIds.
            Assert.Contains("\"fq\":[\"((contentid:* NOT r_appTypeIds:*) OR r_appTypeIds:((11) OR (42)", ask("GetSupportedServers"));
        }

        /// <summary>
        /// A file-system data source is crawled twice. Each run indexes both files and leaves an
        /// idle status in the history, and STOP is refused once the crawl is idle.
        /// </summary>
        [Fact]
        public void CrawlOfAFileSystemDataSourceIndexesItsFolderEndsAndKeepsItsHistory()
        {
            string folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "crawl-9811-" + System.Guid.NewGuid().ToString("N"))).FullName;
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "minutes.txt"), "board minutes");
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "budget.csv"), "year,total");
            // Creates the crawl-9811 core up front, which the collection row and the data source
            // below refer to.
            com.pelvevel.biz.host.Program.IndexServer.GetCore("crawl-9811", true);
            WebDbStore.Insert("collection", "coreId", 9811, "coreName", "crawl-9811", "actualCoreName", "crawl-9811", "cloudId", "1", "clientId", "3");
            string ds = Regex.Match(TestHost.Post("/DatasourceHandler/CreateDatasource", "<CreateDataSourceReq><coreId>9811</coreId><dataSource><datasourceName>crawl-9811</datasourceName><datasourceType>SE_CV_DS_TYPE_NTFS_FILE_SYSTEM</datasourceType><properties><SEProperty><propertyName>includedirectoriespath</propertyName><propertyValue>"
                + folder + "</propertyValue></SEProperty></properties></dataSource><collectionReq><ciserver><cloudID>1</cloudID></ciserver></collectionReq></CreateDataSourceReq>"), "<datasourceId>(\\d+)</datasourceId>").Groups[1].Value;
            WebDbStore.Insert("datasource", "ci_id", 9812, "ci_name", "crawl-9812", "actual_core_name", "crawl-9812", "ClientId", 3, "CoreId", 1, "cloud_id", 1, "dsTypeId", (int)DM2ContentIndexingMsg.SEDSType.FS, "subclient_type", "SE_CV_DS_TYPE_NTFS_FILE_SYSTEM");
            string ask(string verb, object id, string operation) => TestHost.Post("/EDiscoverySvc/" + verb, "<EDiscoveryDatasourceRequest><type>1</type><datasourceId>" + id + "</datasourceId>" + operation + "</EDiscoveryDatasourceRequest>");
            // Polls status every 50 ms, sleeping before each call, for up to 100 tries (about five
            // seconds) until DS_IDLE, and returns the last status.
            string idle() { string status = ""; for (int waited = 0; !status.Contains("<state>DS_IDLE</state>") && waited < 100; waited++) { System.Threading.Thread.Sleep(50); status = ask("EDiscoveryStatus", ds, ""); } return status; }
            Assert.Contains("<errorCode>0</errorCode>", ask("EDiscoveryCrawl", ds, ""));
            Assert.Contains("<totalcount>2</totalcount>", idle());
            // Documents carry the file name and the file text as content.
            Assert.Contains(com.pelvevel.biz.host.Program.IndexServer.GetCore("crawl-9811", false).Snapshot(), d => (string)d["FileName"] == "minutes.txt" && (string)d["content"] == "board minutes");
            Assert.Contains("<errorCode>0</errorCode>", ask("EDiscoveryCrawl", ds, ""));
            idle();
            // Asking to stop a crawl that is already idle fails and names the data source.
            Assert.Contains("STOP of the crawl of data source [crawl-9811] failed", ask("EDiscoveryCrawl", ds, "<operation>STOP</operation>"));
            // Both finished runs appear in the history as idle with totalcount 2. The lazy .*?
            // keeps each match inside one SEDSStatus.
            Assert.Equal(2, Regex.Matches(ask("EDiscoveryCrawlHistory", ds, ""), "<SEDSStatus>.*?<state>DS_IDLE</state><totalcount>2</totalcount>").Count);
            // A data source that was never crawled has an empty history and no status.
            Assert.Equal("<DataSourceHistoryResp />", ask("EDiscoveryCrawlHistory", 9812, ""));
            Assert.Contains("Failed to fetch status for datasourceId 9812", ask("EDiscoveryStatus", 9812, ""));
        }

        /// <summary>
        /// A file-system data source is created in a project after the project is given an index
        /// server and a content analyzer cloud. It is then edited, refused with plan 0, deleted,
        /// and refused for a reviewer browsing a client group.
        /// </summary>
        [Fact]
        public void FileSystemDataSourceIsCreatedInItsProject()
        {
            string mu = Id(Create("case-mu", 908));
            AnalyticsCloud(9822);
            WebDbStore.Insert("indexServer", "cloudId", 9823, "clientId", 9823, "clientName", "ca9823", "hostName", "127.0.0.1", "role", "Content Analyzer", "url", "http://127.0.0.1:" + com.pelvevel.biz.host.Program.IndexServer.Port, "status", "e_OperationStatus_Success");
            WebDbStore.Insert("cloud", "cloudId", 9823, "name", "ca9823", "pseudoClientId", 9823, "status", "e_OperationStatus_Success");
            TestHost.Post("/EDiscoverySvc/SetEDiscoveryClientProperties", "<SetEDiscoveryClientPropertiesRequest><eDiscoveryClientProp><eDiscoveryClient><clientId>" + mu
                + "</clientId></eDiscoveryClient><eDiscoveryClientInfo><contentAnalyzerCloud><cloudId>9823</cloudId></contentAnalyzerCloud><indexServer><clientId>9822</clientId></indexServer></eDiscoveryClientInfo></eDiscoveryClientProp></SetEDiscoveryClientPropertiesRequest>");
            WebDbStore.Insert("plan", "planId", 9821, "xml", WebDbStore.ToXml(new ApiMsg.PlanInfo { summary = new ApiMsg.PlanSummary { plan = new CvEntitiesMsg.PlanEntity { planId = 9821, planName = "dc-plan" } } }));
            // Template slots: {0} is an optional inner datasourceId used to edit, {1} is the
            // include path, and {2} is dcplanid. The outer datasourceId always holds mu.
            string request = "<ClientDatasource><clientId>" + mu + "</clientId><cloudId>9822</cloudId><indexServerClientId>9822</indexServerClientId><datasourceId>" + mu + "</datasourceId><datasources><SEDataSource>{0}<datasourceName>hr docs</datasourceName><datasourceType>SE_CV_DS_TYPE_NTFS_FILE_SYSTEM</datasourceType>"
                + "<properties><SEProperty><propertyName>includedirectoriespath</propertyName><propertyValue>{1}</propertyValue></SEProperty><SEProperty><propertyName>dcplanid</propertyName><propertyValue>{2}</propertyValue></SEProperty></properties></SEDataSource></datasources></ClientDatasource>";
            string hr = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "hr-9821-" + System.Guid.NewGuid().ToString("N"))).FullName;
            string created = TestHost.Post("/EDiscoverySvc/CreateEDiscoveryDatasource", string.Format(request, "", hr, "9821"));
            string ds = Regex.Match(created, "<datasourceId>(\\d+)</datasourceId>").Groups[1].Value;
            Assert.Contains("<errorCode>0</errorCode>", created);
            // The new data source is stored on cloud 9822, the index server given in the request.
            Assert.Equal("9822", WebDbStore.Value("datasource", "cloud_id", "ci_id", ds));
            Assert.Equal(hr, WebDbStore.Value("datasourceProp", "value", "datasourceId", ds, "name", "includedirectoriespath"));
            Assert.Contains("<seaDataSourceId>" + ds + "</seaDataSourceId>", TestHost.Post("/EDiscoverySvc/GetEDiscoveryClientProperties", Client(mu)));
            // Filling {0} with the created id turns the same template into an edit, and the path
            // changes to hr plus "-hr".
            TestHost.Post("/EDiscoverySvc/EditEDiscoveryDatasource", string.Format(request, "<datasourceId>" + ds + "</datasourceId>", hr + "-hr", "9821"));
            Assert.Equal(hr + "-hr", WebDbStore.Value("datasourceProp", "value", "datasourceId", ds, "name", "includedirectoriespath"));
            Assert.Contains("Invalid plan Id", TestHost.Post("/EDiscoverySvc/CreateEDiscoveryDatasource", string.Format(request, "", "/srv", "0")));
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/EDiscoverySvc/DeleteEDiscoveryDatasource", "<EDiscoveryDatasourceRequest><clientId>" + mu + "</clientId><datasourceId>" + ds + "</datasourceId></EDiscoveryDatasourceRequest>"));
            Assert.Null(WebDbStore.Find("datasource", "ci_id", ds));
            // Adds crawltype 2 and client group 77 and closes properties again, so replacing
            // "</properties>" keeps the body well formed.
            string group = "<SEProperty><propertyName>crawltype</propertyName><propertyValue>2</propertyValue></SEProperty>"
                + "<SEProperty><propertyName>ClientGroupId</propertyName><propertyValue>77</propertyValue></SEProperty></properties>";
            HttpResponseMessage byReviewer = TestHost.Send("/EDiscoverySvc/CreateEDiscoveryDatasource", "QSDK tok-reviewer-2",
                string.Format(request, "", hr, "9821").Replace("</properties>", group));
            Assert.Contains("User does not have permission to browse this client/client group", byReviewer.Content.ReadAsStringAsync().Result);
        }
    }
}
