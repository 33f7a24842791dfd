/*
 * Exercises the host's container routes end to end: each fact seeds rows straight into WebDbStore
 * or documents into the host's index server, posts XML bodies through TestHost, and checks the raw
 * XML answer with substring or regex assertions, then the stored rows. The helpers Op, List, Id,
 * Comment, ExportSet, Downloads and NewDownload build request bodies with Admin as the acting
 * user; a step switches to Reviewer to check that access is refused. ReviewSetCloud seeds the
 * review-set index at most once per process, and the facts that add review sets call it first.
 * Facts in the "host" collection run one at a time against the same store and index server, so
 * names carry per-fact prefixes or fresh GUIDs to keep their rows apart.
 */
using System.Linq;
using DM2WebDB;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The container jobs (R13 to R25 in shared/jobs.md), called through the host's routes.</summary>
    [Collection("host")]
    public class ContainersJobsTests
    {
        /// <summary>
        /// User GUIDs sent in the requests; the assertions expect Admin to be shown as user name
        /// admin, and Reviewer to gain view access once a set is shared with user id 2, who is
        /// listed as reviewer.
        /// </summary>
        private const string Admin = "5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11", Reviewer = "9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22";

        /// <summary>
        /// Builds a performContainerOperation body for an ENTITY_REVIEW container on the COMPLIANCE
        /// site, acting as Admin, and returns the raw answer. The extra text goes inside the
        /// container element ahead of containerName and carries the owner type or a containerId;
        /// name and extra are concatenated unescaped, so they must already be valid XML text.
        /// </summary>
        private static string Op(string op, string name, string extra = "")
        {
            return TestHost.Post("/ContainerManagement/performContainerOperation", "<ContainerOperationReq><container>" + extra + "<containerName>" + name
                + "</containerName><containerType>ENTITY_REVIEW</containerType></container><entityType>ENTITY_REVIEW</entityType><fromSite>COMPLIANCE</fromSite><operationType>"
                + op + "</operationType><userGuid>" + Admin + "</userGuid></ContainerOperationReq>");
        }

        /// <summary>
        /// Lists the ENTITY_REVIEW containers that the given user sees on the COMPLIANCE site.
        /// </summary>
        private static string List(string userGuid)
        {
            return TestHost.Post("/ContainerManagement/getContainers", "<GetContainersReq><entityType>ENTITY_REVIEW</entityType><site>COMPLIANCE</site><userGuid>" + userGuid + "</userGuid></GetContainersReq>");
        }

        /// <summary>
        /// Returns the digits of the first containerId element; when there is no match
        /// Groups[1].Value is an empty string, so a failed add shows up later as a request with an
        /// empty id rather than failing here.
        /// </summary>
        private static string Id(string resp)
        {
            return System.Text.RegularExpressions.Regex.Match(resp, "<containerId>(\\d+)</containerId>").Groups[1].Value;
        }

        /// <summary>
        /// The steps run in order and depend on each other: later steps use ids a and b, and expect
        /// b to carry the name given by the rename.
        /// </summary>
        [Fact]
        public void ContainerIsCreatedRenamedSharedListedAndDeleted()
        {
            // Owner type USER_CONTAINER makes each added set belong to the acting user, so its
            // full name is prefixed with that user's name.
            const string mine = "<containerOwnerType>USER_CONTAINER</containerOwnerType>";
            // The add route needs a review-set cloud: with a client name that names no client, the
            // add below answers "No valid RSolr cloud present".
            ReviewSetCloud();
            // a and b are the new container ids; the current client name is kept so the setting
            // can be put back after the failing add.
            string a = Id(Op("ADD", "r17-alpha", mine)), b = Id(Op("ADD", "r17-beta", mine)), client = DM2WebLib.dmConf.getClientName();
            // A web server without a review-set cloud (a client name that names no client) answers the error and makes no set.
            DM2WebLib.dmConf.SetSetting("ClientName", "r17-no-such-client");
            // The finally restores ClientName even when the assertion throws, since every later
            // step and fact runs against the same settings.
            try { Assert.Contains("No valid RSolr cloud present", Op("ADD", "r17-nocloud", mine)); }
            finally { DM2WebLib.dmConf.SetSetting("ClientName", client); }
            // The refused add must leave no container behind in Admin's list.
            Assert.DoesNotContain("r17-nocloud", List(Admin));
            // Puts one document in core rscore<a>, the core named after set a, which the delete of
            // a is later expected to remove.
            com.pelvevel.biz.host.Program.IndexServer.GetCore("rscore" + a, true).Add(new Newtonsoft.Json.Linq.JObject { ["id"] = "r17-doc" });
            // Adding the same name again for the same user is refused with an errLogMessage naming
            // the container.
            Assert.Contains("<errLogMessage>Container r17-alpha exists</errLogMessage>", Op("ADD", "r17-alpha", mine));
            // UPDATE with b's id renames r17-beta to r17-gamma; the full name is expected as the
            // owner's user name, a backslash, then the container name.
            Assert.Contains("<containerFullName>admin\\r17-gamma</containerFullName>", Op("UPDATE", "r17-gamma", "<containerId>" + b + "</containerId>" + mine));
            // Shares b with user id 2 with capability value 1; the access checks that follow show
            // this grants Reviewer view but not edit.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/ContainerManagement/setSharedObjectsOnEntity", "<UpdateShareCapabilitiesOperationReq><entityId>" + b
                + "</entityId><entityType>ENTITY_REVIEW</entityType><shareUserAndGroupCapabilityList><userDetailsAndCapabilities><UserDetailsAndCapabilities><capabilities>1</capabilities><userId>2</userId></UserDetailsAndCapabilities></userDetailsAndCapabilities></shareUserAndGroupCapabilityList><userGuid>"
                + Admin + "</userGuid></UpdateShareCapabilitiesOperationReq>"));
            // The sharing list for b is expected to name the user the set was shared with as
            // reviewer.
            Assert.Contains("<userName>reviewer</userName>", TestHost.Post("/ContainerManagement/getSharedObjectsOnEntity",
                "<GetUserAndGroupListForSharingReq><entityId>" + b + "</entityId><entityType>ENTITY_REVIEW</entityType><userGuid>" + Admin + "</userGuid></GetUserAndGroupListForSharingReq>"));
            // Format template for CheckContainerAccess asked for Reviewer: {0} is the access type
            // and {1} the container id, sent in the ccn element.
            const string access = "<GetContainerAccessReq><accessType>{0}</accessType><ccn>{1}</ccn><containerType>9</containerType><ownerType>GLOBAL</ownerType><userInfo><userGuid>" + Reviewer + "</userGuid></userInfo></GetContainerAccessReq>";
            // Reviewer may view the shared set b.
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/ContainerManagement/CheckContainerAccess", string.Format(access, "VIEW", b)));
            // Capability 1 alone does not give edit access to b.
            Assert.Equal("<boolean>false</boolean>", TestHost.Post("/ContainerManagement/CheckContainerAccess", string.Format(access, "EDIT", b)));
            // Set a was never shared, so Reviewer cannot even view it.
            Assert.Equal("<boolean>false</boolean>", TestHost.Post("/ContainerManagement/CheckContainerAccess", string.Format(access, "VIEW", a)));
            // Reviewer, who only has view access to b, tries to rename it to r17-taken.
            string rename = "<ContainerOperationReq><container><containerId>" + b + "</containerId><containerName>r17-taken</containerName>"
                + "<containerType>ENTITY_REVIEW</containerType></container><entityType>ENTITY_REVIEW</entityType><fromSite>COMPLIANCE</fromSite>"
                + "<operationType>UPDATE</operationType><userGuid>" + Reviewer + "</userGuid></ContainerOperationReq>";
            string refused = TestHost.Post("/ContainerManagement/performContainerOperation", rename);
            // The refusal names the requested new name, not the set's current name r17-gamma.
            Assert.Contains("User does not have edit access to the r17-taken container.", refused);
            // Reviewer's list holds the shared set under its new name and leaves out Admin's
            // unshared set a.
            string shared = List(Reviewer);
            Assert.Contains("<containerName>r17-gamma</containerName>", shared);
            Assert.DoesNotContain("r17-alpha", shared);
            // Reviewer tries to delete both sets; a is refused, and b survives too, as Admin's
            // later list still shows admin\r17-gamma.
            string deleted = TestHost.Post("/ContainerManagement/deleteContainers", "<ContainerDeleteRequest><containers><Container><containerId>" + a
                + "</containerId><containerName>r17-alpha</containerName></Container><Container><containerId>" + b + "</containerId><containerName>r17-gamma</containerName></Container></containers><entityType>ENTITY_REVIEW</entityType><userInfo><userGuid>"
                + Reviewer + "</userGuid></userInfo></ContainerDeleteRequest>");
            Assert.Contains("User does not have Delete access to the r17-alpha container.", deleted);
            // The refused delete left a in place.
            Assert.Contains("<containerName>r17-alpha</containerName>", List(Admin));
            // Admin deletes a alone; this answer is not checked, the list and the core lookup
            // below are.
            TestHost.Post("/ContainerManagement/deleteContainers", "<ContainerDeleteRequest><containers><Container><containerId>" + a
                + "</containerId><containerName>r17-alpha</containerName></Container></containers><entityType>ENTITY_REVIEW</entityType><userInfo><userGuid>" + Admin + "</userGuid></userInfo></ContainerDeleteRequest>");
            string left = List(Admin);
            Assert.DoesNotContain("r17-alpha", left);
            // The core is removed in the background, so the check polls up to 5000 ms for GetCore
            // with false to give null.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => com.pelvevel.biz.host.Program.IndexServer.GetCore("rscore" + a, false) == null, 5000), "review set core kept");
            Assert.Contains("<containerFullName>admin\\r17-gamma</containerFullName>", left);
            // Review sets deleted together take each one's data source with them.
            string c = Id(Op("ADD", "r17-ds-one", mine)), d = Id(Op("ADD", "r17-ds-two", mine));
            // Seeds data source rows 9175 and 9176, which the delete of c and d names through each
            // Container's dataSourceId.
            foreach (int ds in new[] { 9175, 9176 })
                WebDbStore.Insert("datasource", "ci_id", ds, "ci_name", "r17-ds-" + ds, "actual_core_name", "r17-ds-" + ds, "ClientId", 4, "CoreId", 1,
                    "cloud_id", 1);
            // Format template of one Container to delete: {0} the container id, {1} the name
            // suffix, {2} its data source id.
            const string rs = "<Container><containerId>{0}</containerId><containerName>r17-ds-{1}</containerName><dataSourceId>{2}</dataSourceId></Container>";
            Assert.Contains("<errList />", TestHost.Post("/ContainerManagement/deleteContainers", "<ContainerDeleteRequest><containers>"
                + string.Format(rs, c, "one", 9175) + string.Format(rs, d, "two", 9176) + "</containers><entityType>ENTITY_REVIEW</entityType>"
                + "<userInfo><userGuid>" + Admin + "</userGuid></userInfo></ContainerDeleteRequest>"));
            // An empty errList and both rows gone show each set's own data source was removed with
            // it.
            Assert.Null(WebDbStore.Find("datasource", "ci_id", 9175));
            Assert.Null(WebDbStore.Find("datasource", "ci_id", 9176));
        }

        /// <summary>
        /// Posts saveUserComment for container c-r23 as Admin; the body gives the comment and
        /// either a resultSetID, which saves a new comment on that item, or a commentID, which
        /// updates that comment.
        /// </summary>
        private static string Comment(string body)
        {
            return TestHost.Post("/UserComment/saveUserComment", "<UserCommentReq>" + body + "<containerID>c-r23</containerID><userGUID>" + Admin + "</userGUID></UserCommentReq>");
        }

        [Fact]
        public void CommentsAreSavedUpdatedAndReadBackPerItem()
        {
            // Keeps the id of the first comment saved on item doc-1.
            string first = System.Text.RegularExpressions.Regex.Match(Comment("<comment>first look</comment><resultSetID>doc-1</resultSetID>"), "<commentId>(\\d+)</commentId>").Groups[1].Value;
            // A comment on another item, doc-2, which must not appear when doc-1 is read.
            Comment("<comment>privileged</comment><resultSetID>doc-2</resultSetID>");
            // Saving with the commentID updates the comment in place and answers the same id.
            Assert.Contains("<commentId>" + first + "</commentId>", Comment("<comment>second look</comment><commentID>" + first + "</commentID>"));
            // An empty comment text is refused.
            Assert.Contains("Invalid Inputs or Mandatory Field is null", Comment("<comment></comment><resultSetID>doc-3</resultSetID>"));
            // Updating commentID 99999, which does not exist, fails with the update error.
            Assert.Contains("Could not Update User Comments", Comment("<comment>lost</comment><commentID>99999</commentID>"));
            // Reads back the comments of item doc-1 only.
            string doc1 = TestHost.Post("/UserComment/getUserComments", "<GetAnnotationReq><containerGuid>c-r23</containerGuid><resultSetID>doc-1</resultSetID></GetAnnotationReq>");
            // The updated text replaces the first one, the author is shown as admin, and doc-2's
            // comment is not included.
            Assert.Contains("<comment>second look</comment>", doc1);
            Assert.Contains("<userName>admin</userName>", doc1);
            Assert.DoesNotContain("privileged", doc1);
            // Without a resultSetID every comment of the container is returned: two, since the
            // empty comment and the unknown id saved nothing and the update added no row.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(TestHost.Post("/UserComment/getUserComments", "<GetAnnotationReq><containerGuid>c-r23</containerGuid></GetAnnotationReq>"), "<UserCommentReq>").Count);
        }

        /// <summary>
        /// Admin adds three items to a new review set; Reviewer, with no share on it, can neither
        /// add nor patch.
        /// </summary>
        [Fact]
        public void ItemsAreAddedToAReviewSetTheUserMayEdit()
        {
            ReviewSetCloud();
            // The set's GUID comes from the add answer's containerGuid.
            string guid = System.Text.RegularExpressions.Regex.Match(Op("ADD", "r18-set", "<containerOwnerType>USER_CONTAINER</containerOwnerType>"), "<containerGuid>([^<]+)</containerGuid>").Groups[1].Value;
            // Format template whose {0} is the acting user's GUID; the containerId is read from
            // the store by GUID. The third item has aFileId 0 and no filePath.
            string req = "<ContainersItemOperationRequest><req><container><containerGuid>" + guid + "</containerGuid><containerId>" + WebDbStore.Value("container", "containerId", "containerGuid", guid)
                + "</containerId><containerType>ENTITY_REVIEW</containerType></container><operationType>ADDITEM</operationType><resultItems><resultItem>"
                + "<GResultItem><aFileId>7</aFileId><documentId>d-r18-1</documentId><fileName>a.txt</fileName><filePath>/data/a.txt</filePath></GResultItem>"
                + "<GResultItem><aFileId>8</aFileId><documentId>d-r18-2</documentId><fileName>b.txt</fileName><filePath>/data/b.txt</filePath></GResultItem>"
                + "<GResultItem><aFileId>0</aFileId><documentId>d-r18-3</documentId><fileName>online.txt</fileName></GResultItem></resultItem></resultItems><userInfo><userGuid>{0}</userGuid></userInfo></req></ContainersItemOperationRequest>";
            // An empty errList means Admin's add raised no error.
            Assert.Contains("<errList />", TestHost.Post("/ContainerManagement/PerformContainerItemOperation", string.Format(req, Admin)));
            System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> rows = WebDbStore.Select("resultSetItem", "containerGuid", guid);
            // Only the two items with file paths are stored, in request order; the third item is
            // expected to be left out.
            Assert.Equal(new[] { "/data/a.txt", "/data/b.txt" }, rows.ConvertAll(r => r["FilePath"]));
            // The INFO column holds each item's XML, here the second item's documentId.
            Assert.Contains("<documentId>d-r18-2</documentId>", rows[1]["INFO"]);
            // The same request as Reviewer is refused, as Reviewer has no access to this set.
            Assert.Contains("User does not have Edit access to the container", TestHost.Post("/ContainerManagement/PerformContainerItemOperation", string.Format(req, Reviewer)));
            // Changing the operation to PATCH is refused the same way.
            string patch = string.Format(req, Reviewer).Replace("ADDITEM", "PATCH");
            Assert.Contains("User does not have Edit access to the container", TestHost.Post("/ContainerManagement/PerformContainerItemOperation", patch));
            // Still two rows, so neither refused request stored anything.
            Assert.Equal(2, WebDbStore.Select("resultSetItem", "containerGuid", guid).Count);
        }

        /// <summary>
        /// cloudLock and cloudSeeded make ReviewSetCloud seed at most once per process; a second
        /// seeding would insert the same rows again.
        /// </summary>
        private static readonly object cloudLock = new object();
        private static bool cloudSeeded;

        /// <summary>The review-set index: cloud 5181 with the "Review Set" role on the web server's client (5).</summary>
        internal static void ReviewSetCloud()
        {
            lock (cloudLock)
            {
                if (cloudSeeded) return;
                // An index-server row with cloud 5181 on client 5, pointing at the host's
                // in-process index server through its port.
                WebDbStore.Insert("indexServer", "cloudId", "5181", "clientId", "5", "clientName", "webserver", "hostName", "127.0.0.1", "engineName", "reviewset5181",
                    "url", "http://127.0.0.1:" + com.pelvevel.biz.host.Program.IndexServer.Port, "version", "11.36", "port", com.pelvevel.biz.host.Program.IndexServer.Port.ToString(), "engineType", "1", "status", "e_OperationStatus_Success");
                // Cloud 5181 itself, with client 5 as its pseudo client.
                WebDbStore.Insert("cloud", "cloudId", "5181", "name", "reviewset5181", "pseudoClientId", "5", "status", "e_OperationStatus_Success");
                // The "Review Set" role, which the next row links to cloud 5181.
                WebDbStore.Insert("roleMaster", "roleId", "5181", "roleName", "Review Set", "roleVersion", "RSolr 1.0", "hidden", "0");
                WebDbStore.Insert("cloudRole", "cloudId", "5181", "roleId", "5181");
                // Sets up core rscore5181, named like the cores of review sets.
                com.pelvevel.biz.host.Program.IndexServer.GetCore("rscore5181", true);
                // Called only after all rows and the core exist, so the engine information it
                // refreshes can include cloud 5181.
                com.pelvevel.biz.common.AnalyticsEngineImpl.RefreshEngineInfo(com.pelvevel.biz.common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.REVIEWSET);
                // Set only after every step succeeds, so a failure part-way leaves it false.
                cloudSeeded = true;
            }
        }

        /// <summary>
        /// A REVIEWSET container takes two of three indexed documents from another set's core,
        /// lists them, loses one to DELETEITEM, and refuses Reviewer.
        /// </summary>
        [Fact]
        public void IndexedItemsOfAReviewSetAreListedAndDeleted()
        {
            ReviewSetCloud();
            // set is the REVIEWSET container being filled; source is a plain ENTITY_REVIEW
            // container added through Op, whose core supplies the documents.
            string set = TestHost.Post("/ContainerManagement/performContainerOperation", "<ContainerOperationReq><container><containerName>r18-indexed</containerName><containerOwnerType>USER_CONTAINER</containerOwnerType><containerType>REVIEWSET</containerType></container>"
                + "<entityType>REVIEWSET</entityType><fromSite>COMPLIANCE</fromSite><operationType>ADD</operationType><userGuid>" + Admin + "</userGuid></ContainerOperationReq>"), source = Id(Op("ADD", "r18-source"));
            // A cloudId of 0 in the answer would mean the new set was not bound to a cloud.
            Assert.DoesNotContain("<cloudId>0</cloudId>", set);
            string guid = System.Text.RegularExpressions.Regex.Match(set, "<containerGuid>([^<]+)</containerGuid>").Groups[1].Value, id = Id(set);
            // Three documents go into rscore<source>; only x and y are added below, so z must
            // never be listed.
            foreach (string doc in new[] { "x", "y", "z" })
                com.pelvevel.biz.host.Program.IndexServer.GetCore("rscore" + source, true).Add(new Newtonsoft.Json.Linq.JObject { ["id"] = "r18-" + doc, ["CONTENTID"] = "d-r18-" + doc, ["FILE_NAME"] = doc + ".txt" });
            string container = "<container><containerGuid>" + guid + "</containerGuid><containerId>" + id + "</containerId><containerType>ENTITY_REVIEW</containerType></container>";
            // ADDITEM with orgContainer naming the source id and addToIndex true copies documents
            // x and y from the source core into the set.
            Assert.Contains("<errList />", TestHost.Post("/ContainerManagement/PerformContainerItemOperation", "<ContainersItemOperationRequest><req>" + container + "<operationType>ADDITEM</operationType><orgContainer><containerGuid>r18-source</containerGuid><containerId>"
                + source + "</containerId></orgContainer><resultItems><resultItem><GResultItem><aFileId>7</aFileId><documentId>d-r18-x</documentId></GResultItem><GResultItem><aFileId>8</aFileId><documentId>d-r18-y</documentId></GResultItem></resultItem></resultItems>"
                + "<userInfo><userGuid>" + Admin + "</userGuid></userInfo></req><addToIndex>true</addToIndex></ContainersItemOperationRequest>"));
            // Listing request for the set as Admin, ten items per page.
            string get = "<GetContainerItemReq><containerOpReq>" + container + "<userGuid>" + Admin + "</userGuid></containerOpReq><pagingData><pageSize>10</pageSize></pagingData></GetContainerItemReq>";
            string items = TestHost.Post("/ContainerManagement/GetItems", get);
            // Exactly the two added documents are listed, and z is not.
            Assert.Contains("<totalHits>2</totalHits>", items);
            Assert.Contains("<documentId>d-r18-x</documentId>", items);
            Assert.Contains("<documentId>d-r18-y</documentId>", items);
            Assert.DoesNotContain("d-r18-z", items);
            // DELETEITEM removes the item named by documentId d-r18-x.
            Assert.Contains("<errList />", TestHost.Post("/ContainerManagement/PerformContainerItemOperation", "<ContainersItemOperationRequest><req>" + container + "<operationType>DELETEITEM</operationType><resultItems><resultItem>"
                + "<GResultItem><documentId>d-r18-x</documentId></GResultItem></resultItem></resultItems><userInfo><userGuid>" + Admin + "</userGuid></userInfo></req></ContainersItemOperationRequest>"));
            string after = TestHost.Post("/ContainerManagement/GetItems", get);
            // One item remains after the delete.
            Assert.Contains("<totalHits>1</totalHits>", after);
            Assert.DoesNotContain("d-r18-x", after);
            // Reviewer has no view access to the set, whether or not the request names the
            // USER_CONTAINER owner type.
            Assert.Contains("User does not have view access to the container", TestHost.Post("/ContainerManagement/GetItems", get.Replace(Admin, Reviewer)));
            Assert.Contains("User does not have view access to the container", TestHost.Post("/ContainerManagement/GetItems", get.Replace(Admin, Reviewer).Replace("</containerType>", "</containerType><containerOwnerType>USER_CONTAINER</containerOwnerType>")));
        }

        /// <summary>
        /// Two indexed documents are exported: the response is expected to stream the search
        /// answer, and a CSV report with their rows is written under the test folder.
        /// </summary>
        [Fact]
        public void SearchResultsAreExportedAsAStreamedCsv()
        {
            string url = "http://127.0.0.1:" + com.pelvevel.biz.host.Program.IndexServer.Port;
            // Offsets the store's next ids by 100000 to keep this cloud and core apart from ids
            // that other steps get from NewId.
            int cloudId = WebDbStore.NewId("indexServer", "cloudId") + 100000, coreId = WebDbStore.NewId("collection", "coreId") + 100000;
            // Index-server, cloud and collection rows for core r15core on client 3, pointing at
            // the host's in-process index server.
            WebDbStore.Insert("indexServer", "cloudId", cloudId, "clientId", 3, "clientName", "indexserver", "hostName", "127.0.0.1", "engineName", "indexserver", "url", url, "engineType", 1, "role", "EDGE Drive", "multiNode", "0", "version", "11.36");
            WebDbStore.Insert("cloud", "cloudId", cloudId, "name", "r15core", "pseudoClientId", 3, "status", "e_OperationStatus_Success");
            WebDbStore.Insert("collection", "coreId", coreId, "cloudId", cloudId, "clientId", 3, "coreName", "r15core");
            // sc, the value Insert returns, serves as the subclient's id in the association, in
            // the documents' APPID and in the request's appIdList.
            int sc = WebDbStore.Insert("subclient", "clientId", 4, "name", "r15core", "appTypeId", 29, "cloudId", cloudId, "coreId", coreId, "indexingClientType", 1);
            // Gives user 1 the permission value "13" on the subclient, stored as entity type 7.
            WebDbStore.Insert("association", "userId", 1, "entityType", 7, "entityId", sc, "permissions", "13");
            foreach (string name in new[] { "r15-one.txt", "r15-two.txt" })
            {
                // Both documents carry the subclient's APPID and client 4, so the appIdList filter
                // in the request matches them.
                com.pelvevel.biz.host.Program.IndexServer.GetCore("r15core", true).Add(new Newtonsoft.Json.Linq.JObject { ["CONTENTID"] = name, ["FILE_NAME"] = name, ["APPID"] = sc, ["CLIENTID"] = 4,
                    ["DATA_TYPE"] = 1, ["CISTATE"] = 1, ["FOLDER"] = "/data", ["SIZEINKB"] = 3 });
            }
            // Format template of the export request, whose {0} is the output type; the search is
            // limited to the subclient's app id.
            string export = "<SearchExportRequest><searchReq><mode>COMPLIANCE</mode><userInformation><userName>admin</userName></userInformation><advSearchGrp><galaxyFilter><CVGalaxySecurityGroup><appIdList><int>" + sc
                + "</int></appIdList></CVGalaxySecurityGroup></galaxyFilter></advSearchGrp><searchProcessingInfo><resultOffset>0</resultOffset><pageSize>10</pageSize></searchProcessingInfo></searchReq><outType>{0}</outType></SearchExportRequest>";
            // Sent as TestHost.Admin and read as the raw body; the streamed answer must report two
            // hits.
            string csv = TestHost.Send("/SearchImpl/ExportSearchResults", TestHost.Admin, string.Format(export, 0)).Content.ReadAsStringAsync().Result;
            Assert.Contains("\"numFound\":2", csv);
            // Single picks the one AnalyticsReport.csv mentioning r15-one.txt, so reports left by
            // other facts are passed over, but exactly one may match.
            string report = System.IO.Directory.GetFiles(TestSettings.Folder, "AnalyticsReport.csv", System.IO.SearchOption.AllDirectories).Select(System.IO.File.ReadAllText).Single(t => t.Contains("r15-one.txt"));
            // Three lines: one for each of the two documents and one more.
            Assert.Equal(3, report.Trim().Split('\n').Length);
            // Expects client id 4, the subclient id and the value 3 as consecutive fields of a
            // row.
            Assert.Contains(",4," + sc + ",3,", report);
            Assert.Contains("r15-two.txt", report);
            // Adds query parameters after pageSize: the UTC time zone and a response field list of
            // CONTENTID and FILE_NAME.
            string zone = "<pageSize>10</pageSize><queryParams><SearchParameters><param>JAVA_CLIENT_TIMEZONE_ID</param><value>UTC</value></SearchParameters>"
                + "<SearchParameters><param>RESPONSE_FIELD_LIST</param><value>CONTENTID,FILE_NAME</value></SearchParameters></queryParams>";
            // The request with these parameters still finds both documents.
            string zoned = TestHost.Post("/SearchImpl/ExportSearchResults", string.Format(export, 0).Replace("<pageSize>10</pageSize>", zone));
            Assert.Contains("\"numFound\":2", zoned);
            // A request with no searchReq is answered with the NULL request message.
            Assert.Contains("Export Search request supplied is NULL", TestHost.Send("/SearchImpl/ExportSearchResults", TestHost.Admin, "<SearchExportRequest><outType>0</outType></SearchExportRequest>").Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Two queries are saved to a query set, one is deleted by its queryId, and canSaveQuery is
        /// asked about existing and new names.
        /// </summary>
        [Fact]
        public void QueriesAreSavedToAQuerySetListedAndDeleted()
        {
            // Adds a user-owned ENTITY_QUERY container as Admin.
            string made = TestHost.Post("/ContainerManagement/performContainerOperation", "<ContainerOperationReq><container><containerName>r20-queries</containerName><containerOwnerType>USER_CONTAINER</containerOwnerType></container>"
                + "<entityType>ENTITY_QUERY</entityType><fromSite>COMPLIANCE</fromSite><operationType>ADD</operationType><userGuid>" + Admin + "</userGuid></ContainerOperationReq>");
            // Container element of the new set, reused by the add, list and delete requests.
            string set = "<container><containerGuid>" + System.Text.RegularExpressions.Regex.Match(made, "<containerGuid>([^<]+)</containerGuid>").Groups[1].Value + "</containerGuid><containerId>" + Id(made)
                + "</containerId><containerType>ENTITY_QUERY</containerType></container>";
            // Format template of one saved query: {0} the set's GUID, {1} the query name, {2} its
            // search terms.
            const string query = "<SearchQuery><commServContainerGuid>{0}</commServContainerGuid><queryName>{1}</queryName><searchTerms>{2}</searchTerms><userGuid>" + Admin + "</userGuid><attr>5</attr></SearchQuery>";
            // The same GUID as in made, read back out of the set element.
            string guid = System.Text.RegularExpressions.Regex.Match(set, "<containerGuid>([^<]+)</containerGuid>").Groups[1].Value;
            // Each query is added in its own ADDITEM request; these answers are not checked, the
            // listing is.
            foreach (string[] q in new[] { new[] { "r20-contracts", "contract AND signed" }, new[] { "r20-invoices", "invoice" } })
                TestHost.Post("/ContainerManagement/PerformContainerItemOperation", "<ContainersItemOperationRequest><req>" + set + "<operationType>ADDITEM</operationType><searchQueries><searchQueryList>"
                    + string.Format(query, guid, q[0], q[1]) + "</searchQueryList></searchQueries><userInfo><userGuid>" + Admin + "</userGuid></userInfo></req><addToIndex>true</addToIndex></ContainersItemOperationRequest>");
            // Listing request for the query set as Admin.
            string list = "<GetContainerItemReq><containerOpReq>" + set + "<entityType>ENTITY_QUERY</entityType><userGuid>" + Admin + "</userGuid></containerOpReq></GetContainerItemReq>";
            string listed = TestHost.Post("/ContainerManagement/GetItems", list);
            // A query saved without queryXml is listed with an empty queryXml element between its
            // name and terms.
            Assert.Contains("<queryName>r20-contracts</queryName><queryXml /><searchTerms>contract AND signed</searchTerms>", listed);
            // The invoices query's id is read from the listing, relying on queryId coming directly
            // before queryName.
            string invoices = System.Text.RegularExpressions.Regex.Match(listed, "<queryId>(\\d+)</queryId><queryName>r20-invoices<").Groups[1].Value;
            TestHost.Post("/ContainerManagement/PerformContainerItemOperation", "<ContainersItemOperationRequest><req>" + set + "<operationType>DELETEITEM</operationType><searchQueries><searchQueryList><SearchQuery><queryId>"
                + invoices + "</queryId></SearchQuery></searchQueryList></searchQueries><userInfo><userGuid>" + Admin + "</userGuid></userInfo></req></ContainersItemOperationRequest>");
            // The listing is re-read into listed: one query is left, and it is not the deleted
            // one.
            Assert.Contains("<totalHits>1</totalHits>", listed = TestHost.Post("/ContainerManagement/GetItems", list));
            Assert.DoesNotContain("r20-invoices", listed);
            // canSaveQuery template whose {0} is the query name and {1} the search mode.
            string check = "<SearchQuery><commServContainerGuid>" + guid + "</commServContainerGuid><queryName>{0}</queryName><searchReq><mode>{1}</mode></searchReq><userGuid>" + Admin + "</userGuid></SearchQuery>";
            // The test expects 3 for a name already saved on COMPLIANCE, 0 for a new name there,
            // and 2 for a new name with mode global.
            Assert.Equal("<int>3</int>", TestHost.Post("/QueryImpl/canSaveQuery", string.Format(check, "r20-contracts", "COMPLIANCE")));
            Assert.Equal("<int>0</int>", TestHost.Post("/QueryImpl/canSaveQuery", string.Format(check, "r20-letters", "COMPLIANCE")));
            Assert.Equal("<int>2</int>", TestHost.Post("/QueryImpl/canSaveQuery", string.Format(check, "r20-letters", "global")));
        }

        /// <summary>
        /// Two tag sets are added, yet GetAllTags answers an empty list and both tagging routes
        /// answer error 3504.
        /// </summary>
        [Fact]
        public void TagSetsAreListedButTaggingNeedsTheLicence()
        {
            foreach (string name in new[] { "r21-privilege", "r21-hot" })
                TestHost.Post("/ContainerManagement/performContainerOperation", "<ContainerOperationReq><container><containerName>" + name + "</containerName></container><entityType>ENTITY_TAG</entityType><fromSite>COMPLIANCE</fromSite><operationType>ADD</operationType><userGuid>" + Admin + "</userGuid></ContainerOperationReq>");
            string sets = TestHost.Post("/TagsImpl/GetAllTags", "<GetContainersReq><entityType>ENTITY_TAG</entityType><site>COMPLIANCE</site><userGuid>" + Admin + "</userGuid></GetContainersReq>");
            // Whole-answer equality: the list must stay empty although the two sets were just
            // added.
            Assert.Equal("<GetAllContainerResp><listOftagSetList /></GetAllContainerResp>", sets);
            // Saving tags and reading them are both refused with error code 3504.
            Assert.Contains("<errorCode>3504</errorCode>", TestHost.Post("/TagsImpl/SaveTags", "<SaveTagReq><container><containerGuid>x</containerGuid></container><tags><Tag><name>hot</name></Tag></tags><userGuid>" + Admin + "</userGuid></SaveTagReq>"));
            Assert.Contains("<errorCode>3504</errorCode>", TestHost.Post("/TagHelper/GetTags", "<GetTagsReq><userName>admin</userName></GetTagsReq>"));
        }

        /// <summary>
        /// Summary and detail fields are read from legalHold rows; an unknown hold and the
        /// storage-policy request answer error codes.
        /// </summary>
        [Fact]
        public void LegalHoldSummaryAndDetailComeFromTheHold()
        {
            // Hold 9201 has every field; hold 9202 has no description, creator or create time.
            WebDbStore.Insert("legalHold", "LHId", "9201", "LHName", "r22-acme", "backupSetId", "9301", "groups", "legal;hr", "storage_policy", "lh-policy", "default_retention", "365",
                "description", "Acme litigation", "create_by", Admin, "create_time", "1767225600");
            WebDbStore.Insert("legalHold", "LHId", "9202", "LHName", "r22-beta", "backupSetId", "9302", "groups", "legal", "storage_policy", "lh-other", "default_retention", "30");
            // The summary lists its fields in alphabetical order, shows contents as 0 and the
            // creator GUID as user name admin.
            Assert.Contains("<accessibleGroups>legal;hr</accessibleGroups><contents>0</contents><createTime>1767225600</createTime><createdBy>admin</createdBy><defaultRetention>365</defaultRetention>",
                TestHost.Post("/LegalHoldImpl/PopulateLegalHoldSummary", "<ContainersLegalHoldRequest><LHId>9201</LHId></ContainersLegalHoldRequest>"));
            // A hold id that has no row, 9299, answers error 5007.
            Assert.Contains("<errorCode>5007</errorCode>", TestHost.Post("/LegalHoldImpl/PopulateLegalHoldSummary", "<ContainersLegalHoldRequest><LHId>9299</LHId></ContainersLegalHoldRequest>"));
            // The detail is found by backupSetID and gives that hold's backup set, policy and
            // retention.
            Assert.Equal("<LegalHoldDetail><backupSetId>9302</backupSetId><policyName>lh-other</policyName><retention>30</retention></LegalHoldDetail>", TestHost.Post("/LegalHoldImpl/PopulateLegalHoldDetail", "<ContainersLegalHoldRequest><backupSetID>9302</backupSetID></ContainersLegalHoldRequest>"));
            // A hold name that exists is reported as taken.
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/LegalHoldImpl/isLegalHoldNameExist", "<ContainersLegalHoldRequest><name>r22-acme</name></ContainersLegalHoldRequest>"));
            // The storage-policy request is answered with error 5002.
            Assert.Contains("<errorCode>5002</errorCode>", TestHost.Post("/LegalHoldImpl/GetLegalHoldStoragePolicy", "<LHStoragePolicyReq><userinfo><userName>admin</userName><domain><isCS>true</isCS></domain></userinfo></LHStoragePolicyReq>"));
        }

        /// <summary>
        /// Scheduling makes a task of a known workflow; an unknown workflow makes none; a given
        /// taskId updates that task; delete removes it once.
        /// </summary>
        [Fact]
        public void WorkflowIsScheduledAsATaskOfTheKnownWorkflowAndDeleted()
        {
            // Workflow r24-notify with id 9401, which the stored task must reference.
            WebDbStore.Insert("workflow", "name", "r24-notify", "id", "9401", "clientId", "2");
            // Format template: {0} the workflow name, {1} the input Id; the workflow input is
            // escaped XML, so it travels as text.
            const string req = "<ContainersScheduleRequest><workflowName>{0}</workflowName><subtaskName>nightly</subtaskName><workflowInput>&lt;inputs&gt;&lt;Id&gt;{1}&lt;/Id&gt;&lt;/inputs&gt;</workflowInput></ContainersScheduleRequest>";
            string scheduled = TestHost.Post("/Scheduler/ScheduleWorkflow", string.Format(req, "r24-notify", "r24-first"));
            Assert.Contains("<errorCode>0</errorCode>", scheduled);
            // An unknown workflow name fails, naming the workflow, and stores no task.
            Assert.Contains("Failed to create workflow r24-none", TestHost.Post("/Scheduler/ScheduleWorkflow", string.Format(req, "r24-none", "r24-second")));
            // Find returns the first task whose XML mentions r24-; the unknown workflow's request
            // stored none.
            System.Collections.Generic.Dictionary<string, string> task = WebDbStore.Select("task").Find(t => t["xml"]?.Contains("r24-") == true);
            // The input is kept escaped as workflowJobOptions, and the task refers to workflow
            // 9401.
            Assert.Contains("<workflowJobOptions>&lt;inputs&gt;&lt;Id&gt;r24-first&lt;/Id&gt;&lt;/inputs&gt;</workflowJobOptions>", task["xml"]);
            Assert.Contains("<workflowId>9401</workflowId>", task["xml"]);
            // The scheduling answer names the task id just stored.
            Assert.Contains("<taskId>" + task["taskId"] + "</taskId>", scheduled);
            // Scheduling again with that taskId answers the same task id instead of making a new
            // task.
            Assert.Contains("<taskId>" + task["taskId"] + "</taskId><taskIds /><result><errorCode>0</errorCode>", TestHost.Post("/Scheduler/ScheduleWorkflow",
                string.Format(req, "r24-notify", "r24-third").Replace("</workflowInput>", "</workflowInput><taskId>" + task["taskId"] + "</taskId>")));
            // The task's XML now holds the third request's input.
            Assert.Contains("r24-third", WebDbStore.Value("task", "xml", "taskId", task["taskId"]));
            // No task anywhere holds the failed request's input.
            Assert.DoesNotContain("r24-second", string.Concat(WebDbStore.Select("task").ConvertAll(t => t["xml"])));
            // Delete request naming the scheduled task by id.
            string delete = "<ContainersScheduleRequest><taskIds><int>" + task["taskId"] + "</int></taskIds></ContainersScheduleRequest>";
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/Scheduler/DeleteSchedules", delete));
            // The deleted task's row is gone.
            Assert.Null(WebDbStore.Find("task", "taskId", task["taskId"]));
            // A second delete of the same task answers error 2 naming it.
            Assert.Contains("<errorCode>2</errorCode><errorMessage>No task " + task["taskId"] + "</errorMessage>", TestHost.Post("/Scheduler/DeleteSchedules", delete));
        }

        /// <summary>
        /// Reads an HTML file from a fresh temp folder with and without keyword highlighting, and
        /// refuses a file outside it.
        /// </summary>
        [Fact]
        public void PreviewIsReadAndHighlightedByThePreviewService()
        {
            // A fresh folder per run, so the file cannot clash with another fact or run.
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "r25-" + System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            string file = System.IO.Path.Combine(folder, "doc.html");
            System.IO.File.WriteAllText(file, "<html><body>Contract signed by ACME; the contract ends 2027.</body></html>");
            // Format template: {0} fileToRead, {1} whether highlighting is on; the keyword is
            // contract.
            string req = "<ContainersPreviewRequest><previewPath>" + file + "</previewPath><fileToRead>{0}</fileToRead><previewInputs><EnableHighlighting>{1}</EnableHighlighting><Keyword>contract</Keyword><documentId>r25-doc</documentId></previewInputs></ContainersPreviewRequest>";
            // With fileToRead empty, previewPath itself is read; without highlighting the body
            // text comes back plain.
            Assert.Contains("Contract signed by ACME; the contract ends", TestHost.Post("/PreviewProcessor/processPreview", string.Format(req, "", "false")));
            // Each match, in either case (Contract and contract), is wrapped in an em element of
            // class highlight, escaped since the preview travels as text inside XML.
            Assert.Contains("&lt;em class=\"highlight\"&gt;Contract&lt;/em&gt; signed by ACME; the &lt;em class=\"highlight\"&gt;contract&lt;/em&gt; ends",
                TestHost.Post("/PreviewProcessor/processPreview", string.Format(req, "", "true")));
            // A fileToRead climbing out with ../ segments is refused as not accessible, naming the
            // path; Send is used to read the raw body.
            Assert.Contains("Preview for the file is not accessible: ../../etc/passwd",
                TestHost.Send("/PreviewProcessor/processPreview", TestHost.Admin, string.Format(req, "../../etc/passwd", "true")).Content.ReadAsStringAsync().Result);
            // Removed only when every assertion above passed.
            System.IO.Directory.Delete(folder, true);
        }

        /// <summary>
        /// Adds a user-owned container of the given entity type as Admin and returns the raw
        /// answer.
        /// </summary>
        private static string ExportSet(string name, string type)
        {
            return TestHost.Post("/ContainerManagement/performContainerOperation", "<ContainerOperationReq><container><containerName>" + name + "</containerName><containerOwnerType>USER_CONTAINER</containerOwnerType></container>"
                + "<entityType>" + type + "</entityType><fromSite>COMPLIANCE</fromSite><operationType>ADD</operationType><userGuid>" + Admin + "</userGuid></ContainerOperationReq>");
        }

        /// <summary>
        /// Lists the set's items filtered on the Description column with the one given value, ten
        /// per page.
        /// </summary>
        private static string Downloads(string made, string type, string description)
        {
            string guid = System.Text.RegularExpressions.Regex.Match(made, "<containerGuid>([^<]+)</containerGuid>").Groups[1].Value;
            return TestHost.Post("/ContainerManagement/GetItems", "<GetContainerItemReq><containerOpReq><container><containerGuid>" + guid + "</containerGuid><containerId>" + Id(made) + "</containerId><containerType>" + type
                + "</containerType></container><entityType>" + type + "</entityType><userGuid>" + Admin + "</userGuid></containerOpReq><filter><whereClauses><FilterCondition><columnName>Description</columnName><values><string>"
                + description + "</string></values></FilterCondition></whereClauses></filter><pagingData><pageSize>10</pageSize></pagingData></GetContainerItemReq>");
        }

        // A download of one item, made by the download job in the set.
        private static string NewDownload(string made, string description)
        {
            // The set's GUID, taken from the add answer.
            string guid = System.Text.RegularExpressions.Regex.Match(made, "<containerGuid>([^<]+)</containerGuid>").Groups[1].Value;
            // The description serves as the download's description, as the documentId suffix and
            // as the file name; the downLoadId is returned, or "" when the answer has none.
            return System.Text.RegularExpressions.Regex.Match(TestHost.Post("/DownLoad/addDownLoadItems", "<RestoreDownloadRequest><request><container><containerId>" + Id(made) + "</containerId><containerGuid>" + guid
                + "</containerGuid></container><downLoadDesc>" + description + "</downLoadDesc><restoreType>2</restoreType><insertPoerRstReq><userguid>" + Admin + "</userguid><listOfItems><resultItem><GResultItem><aFileId>9901</aFileId>"
                + "<appId>11</appId><appType>33</appType><commcellNo>2</commcellNo><documentId>r19-" + description + "</documentId><filePath>/data/" + description + ".txt</filePath></GResultItem></resultItem></listOfItems></insertPoerRstReq></request></RestoreDownloadRequest>"),
                "<downLoadId>([^<]+)</downLoadId>").Groups[1].Value;
        }

        /// <summary>
        /// Two downloads are made in each set type; the Description filter returns one for
        /// ENTITY_EXPORT and both for ENTITY_ASYNC_EXPORT.
        /// </summary>
        [Fact]
        public void DescriptionFilterNarrowsExportSetsButNotAsyncExportSets()
        {
            foreach (string type in new[] { "ENTITY_EXPORT", "ENTITY_ASYNC_EXPORT" })
            {
                string made = ExportSet("r19-filter-" + type, type);
                foreach (string d in new[] { "may mail", "june files" })
                    NewDownload(made, d);
                string listed = Downloads(made, type, "june files");
                Assert.Contains("<description>june files</description>", listed);
                // Only ENTITY_EXPORT applies the filter: one download for it, both for the async
                // type.
                Assert.Equal(type == "ENTITY_EXPORT" ? 1 : 2, System.Text.RegularExpressions.Regex.Matches(listed, "<GDownLoadItem>").Count);
            }
        }

        /// <summary>
        /// A set with two downloads lists both with their fields; deleting the set removes its
        /// downloads too.
        /// </summary>
        [Fact]
        public void DownloadsOfAnExportSetAreListedAndGoWithTheSet()
        {
            string made = ExportSet("r19-exports", "ENTITY_EXPORT");
            // march keeps the first download's id for the field check below.
            string guid = System.Text.RegularExpressions.Regex.Match(made, "<containerGuid>([^<]+)</containerGuid>").Groups[1].Value, march = NewDownload(made, "march mail");
            NewDownload(made, "april files");
            string set = "<container><containerGuid>" + guid + "</containerGuid><containerId>" + Id(made) + "</containerId><containerType>ENTITY_EXPORT</containerType></container>";
            string listed = TestHost.Post("/ContainerManagement/GetItems", "<GetContainerItemReq><containerOpReq>" + set + "<entityType>ENTITY_EXPORT</entityType><userGuid>" + Admin + "</userGuid></containerOpReq><pagingData><pageSize>10</pageSize></pagingData></GetContainerItemReq>");
            // Both downloads are listed.
            Assert.Contains("<totalHits>2</totalHits>", listed);
            // The fields come in alphabetical order; the destination path is empty and
            // downLoadSetID is the set's GUID.
            Assert.Contains("<description>march mail</description><destinationPath /><downLoadID>" + march + "</downLoadID><downLoadSetID>" + guid + "</downLoadSetID>", listed);
            // Each download was made with one item.
            Assert.Contains("<totalItemsCount>1</totalItemsCount>", listed);
            // The Replace turns the container element into Container, the element name the delete
            // request uses.
            Assert.Contains("<errList />", TestHost.Post("/ContainerManagement/deleteContainers", "<ContainerDeleteRequest><containers>" + set.Replace("container>", "Container>") + "</containers><entityType>ENTITY_EXPORT</entityType><userInfo><userGuid>" + Admin + "</userGuid></userInfo></ContainerDeleteRequest>"));
            // No download row refers to the set any more, and the set's own row is gone.
            Assert.Empty(WebDbStore.Select("download", "DownLoadSetID", guid));
            Assert.Null(WebDbStore.Find("container", "containerGuid", guid));
        }

        /// <summary>
        /// A temp repository is browsed folders first, and a path climbing above its root lists
        /// nothing; UNC browsing lists a host's folders.
        /// </summary>
        [Fact]
        public void RepositoryIsBrowsedFoldersFirstAndNotOutsideIt()
        {
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "r13-" + System.Guid.NewGuid().ToString("N"));
            // packages holds folder linux and files readme.txt and a-first.zip.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "packages", "linux"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(root, "packages", "readme.txt"), "abc");
            System.IO.File.WriteAllText(System.IO.Path.Combine(root, "packages", "a-first.zip"), "zip");
            // Repository 9131, whose network path is the temp root, is what serverId names in the
            // browse requests.
            WebDbStore.Insert("dcRepository", "repositoryId", "9131", "networkPath", root);
            const string req = "<ContainersBrowseRequest><browsePath>{0}</browsePath><serverId>9131</serverId></ContainersBrowseRequest>";
            string packages = TestHost.Post("/BrowseManager/browseAkamaiLocation", string.Format(req, "/packages/"));
            // Folders come before files, and files sort by name: linux, then a-first.zip, then
            // readme.txt.
            Assert.Equal(new[] { "linux", "a-first.zip", "readme.txt" }, System.Text.RegularExpressions.Regex.Matches(packages, "<name>([^<]+)</name>").Select(m => m.Groups[1].Value));
            // A folder is given fileType 1.
            Assert.Contains("<name>linux</name><fileType>1</fileType>", packages);
            // An empty browse path lists the repository root.
            Assert.Contains("<name>packages</name><fileType>1</fileType>", TestHost.Post("/BrowseManager/browseAkamaiLocation", string.Format(req, "")));
            // A path that climbs above the root answers an empty body.
            Assert.Equal("", TestHost.Post("/BrowseManager/browseAkamaiLocation", string.Format(req, "packages/../..")));
            System.IO.Directory.Delete(root, true);
            // The host is a folder created relative to the working directory; browsing \\<host> is
            // expected to list legal, and \\<host>\legal to list cases.
            string host = "r13host-" + System.Guid.NewGuid().ToString("N");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(host, "legal", "cases"));
            const string unc = "<EDiscoveryBrowseReq><browseItem><clientID>0</clientID><path>{0}</path><user><userName>svc</userName></user></browseItem><browseType>UNC</browseType>"
                + "<datasourceType>SE_CV_DS_TYPE_NTFS_FILE_SYSTEM</datasourceType></EDiscoveryBrowseReq>";
            Assert.Contains("<name>legal</name>", TestHost.Post("/EDiscoverySvc/BrowseAsset", string.Format(unc, "\\\\" + host)));
            Assert.Contains("<name>cases</name>", TestHost.Post("/EDiscoverySvc/BrowseAsset", string.Format(unc, "\\\\" + host + "\\legal")));
            System.IO.Directory.Delete(host, true);
        }

        /// <summary>
        /// A review set's items are dumped to an XML file in the background; the status request
        /// reports the same export when it completes.
        /// </summary>
        [Fact]
        public void ReviewSetIsDumpedToXmlInTheBackground()
        {
            // A fresh GUID per run; no container row is needed, only the item rows.
            string guid = System.Guid.NewGuid().ToString();
            foreach (string doc in new[] { "r16-a", "r16-b", "r16-c" })
                WebDbStore.Insert("resultSetItem", "containerGuid", guid, "ID", doc, "INFO", "<GResultItem><documentId>" + doc + "</documentId></GResultItem>");
            // The first request starts the export and answers STARTED at once.
            string started = TestHost.Post("/SaveReviewSetXml/exportReviewSet", "<ReviewSetDetailsReq><containerGuid>" + guid + "</containerGuid></ReviewSetDetailsReq>");
            Assert.Contains("<status>STARTED</status>", started);
            string status = "";
            // Polls up to 50 times, sleeping 100 ms after each try, until the status says
            // COMPLETED.
            for (int i = 0; i < 50 && !status.Contains("COMPLETED"); i++, System.Threading.Thread.Sleep(100))
                status = TestHost.Post("/SaveReviewSetXml/exportReviewSet", "<ReviewSetDetailsReq><isStatusCheck>true</isStatusCheck><containerGuid>" + guid + "</containerGuid></ReviewSetDetailsReq>");
            // The status names the export id that the start answered.
            Assert.Contains("<exportId>" + System.Text.RegularExpressions.Regex.Match(started, "<exportId>([^<]+)</exportId>").Groups[1].Value + "</exportId>", status);
            // The file at the export's destPath holds the root element and one line per item, in
            // insertion order.
            Assert.Equal(new[] { "<DM2ContentIndexing_GResultItems>", "<GResultItem><documentId>r16-a</documentId></GResultItem>", "<GResultItem><documentId>r16-b</documentId></GResultItem>",
                "<GResultItem><documentId>r16-c</documentId></GResultItem>", "</DM2ContentIndexing_GResultItems>" }, System.IO.File.ReadAllLines(WebDbStore.Value("containerExport", "destPath", "containerId", guid)));
            // A request with no container GUID answers Invalid input.
            Assert.Contains("<errLogMessage>Invalid input</errLogMessage>", TestHost.Post("/SaveReviewSetXml/exportReviewSet", "<ReviewSetDetailsReq></ReviewSetDetailsReq>"));
        }

        /// <summary>
        /// Four items with a page size of 2 give two EDRM pages: a and b on the first, c alone on
        /// the second, and the second links back to the first.
        /// </summary>
        [Fact]
        public void ReviewSetIsExportedAsEdrmPages()
        {
            string guid = System.Guid.NewGuid().ToString();
            // Container 9141 owned by Admin, whose GUID the export request names.
            WebDbStore.Insert("container", "containerId", "9141", "containerGuid", guid, "containerName", "r14-set", "entityType", "9", "userGuid", Admin);
            // Each item's XML carries file name, path and size, which the pages show as
            // ExternalFile attributes.
            foreach (string doc in new[] { "r14-a", "r14-b", "r14-c" })
                WebDbStore.Insert("resultSetItem", "containerGuid", guid, "ID", doc, "RESTORE_STATUS", "0", "INFO", "<GResultItem><documentId>" + doc + "</documentId><fileName>" + doc + ".txt</fileName><filePath>/data/" + doc + ".txt</filePath><sizeKB>2</sizeKB></GResultItem>");
            // A control character in the path makes this item's XML unreadable; it alone is left out of its page.
            WebDbStore.Insert("resultSetItem", "containerGuid", guid, "ID", "r14-d", "RESTORE_STATUS", "0", "OREG_FILE_PATH", "/data/r14-\u0001d.txt",
                "INFO", "<GResultItem><documentId>r14-d</documentId></GResultItem>");
            // customPageSize 2 puts two items on each page.
            string req = "<ContainersEdrmRequest><generationReq><containerId>" + guid + "</containerId><entity>ReviewSet</entity><name>r14-export</name><userInfo><userGuid>" + Admin
                + "</userGuid><userName>admin</userName></userInfo><zipMode>VIEW_EDRM</zipMode></generationReq><zipmode>VIEW_EDRM</zipmode><customPageSize>2</customPageSize></ContainersEdrmRequest>";
            // The answer must be exactly the view URL of page 0; first captures the numeric folder
            // name in it.
            string first = System.Text.RegularExpressions.Regex.Match(TestHost.Post("/ExportHandler/exportToEdrmXML", req), "^<string>/edrmXmlView/" + Admin + "/Xmls/(\\d+)/r14-export_0.xml</string>$").Groups[1].Value;
            // The pages are written under the restore folder, in WebServerFiles, then Admin's
            // GUID, Xmls and that folder.
            string folder = System.IO.Path.Combine(DM2WebLib.dmConf.getRestoreFolderPath(), "WebServerFiles", Admin, "Xmls", first);
            string[] pages = { System.IO.File.ReadAllText(System.IO.Path.Combine(folder, "r14-export_0.xml")), System.IO.File.ReadAllText(System.IO.Path.Combine(folder, "r14-export_1.xml")) };
            // Page 0 holds a and b.
            Assert.Equal(new[] { "r14-a", "r14-b" }, System.Text.RegularExpressions.Regex.Matches(pages[0], "<Document DocID=\"([^\"]+)\"").Select(m => m.Groups[1].Value));
            // c's Hash attribute is expected to be its document id.
            Assert.Contains("<ExternalFile FilePath=\"/data/r14-c.txt\" FileName=\"r14-c.txt\" FileSize=\"2\" Hash=\"r14-c\" />", pages[1]);
            // Page 1 has c and d, but d is left out, so one document remains.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(pages[1], "<Document DocID="));
            // Page 1 links back to page 0 through the same view URL form.
            Assert.Contains("PreviousPageLink=\"/edrmXmlView/" + Admin + "/Xmls/" + first + "/r14-export_0.xml\"", pages[1]);
            // Without a name the answer carries the ArgumentNullException message for parameter
            // name.
            Assert.Contains("Value cannot be null. (Parameter 'name')", TestHost.Send("/ExportHandler/exportToEdrmXML", TestHost.Admin, req.Replace("<name>r14-export</name>", "")).Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Reviewer owns a container named My ReviewSet; its delete is refused with error 4005 and
        /// the row stays.
        /// </summary>
        [Fact]
        public void DefaultSetsAreNotDeletedEvenByTheirOwner()
        {
            WebDbStore.Insert("container", "containerId", "9171", "containerGuid", "r17-my-set", "containerName", "My ReviewSet", "entityType", "9", "userGuid", Reviewer);
            Assert.Contains("<errorCode>4005</errorCode>", TestHost.Post("/ContainerManagement/deleteContainers", "<ContainerDeleteRequest><containers><Container><containerId>9171</containerId><containerName>My ReviewSet</containerName></Container></containers>"
                + "<entityType>ENTITY_REVIEW</entityType><userInfo><userGuid>" + Reviewer + "</userGuid></userInfo></ContainerDeleteRequest>"));
            Assert.NotNull(WebDbStore.Find("container", "containerGuid", "r17-my-set"));
        }

        [Fact]
        public void ReviewSetAnalysisRunsUpToTheRScript()
        {
            // Links container 9181 to data source 9182 through a lookup property named
            // 9181_ConversationDataSourceId.
            WebDbStore.Insert("dcLookupEntityProp", "entityType", "4", "id", "9181", "name", "9181_ConversationDataSourceId", "value", "9182");
            // Data source 9182, whose core r18_conv_core is expected as the analysis's target
            // core.
            WebDbStore.Insert("datasource", "ci_id", "9182", "ci_name", "r18-conversations", "core_name", "r18_conv_core", "actual_core_name", "r18_conv_core", "cloud_id", "1");
            // The analysis is expected to fail at the R script with error 4520; its input file is
            // still written first.
            Assert.Contains("<errLogMessage>Error occurred while running R script</errLogMessage><errorCode>4520</errorCode>",
                TestHost.Post("/ReviewSet/analyseReviewSetData", "<AnalyzeDataReq><analyzeDataOption>CONVERSATION_DATA</analyzeDataOption><containerId>9181</containerId></AnalyzeDataReq>"));
            string input = System.IO.Path.Combine(DM2WebLib.dmConf.getGalaxyHomeDir(), "Base", "ReviewSetAnalysis", "9181_CONVERSATION_DATA.json");
            Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(input));
            // The input names the option, the source core rscore<containerId> and the data
            // source's core as target.
            Assert.Equal(new[] { "CONVERSATION_DATA", "rscore9181", "r18_conv_core" }, new[] { (string)json["analyzeDataOption"], (string)json["sourceCore"], (string)json["targetCore"] });
            // Removed so the next run starts without this input.
            System.IO.File.Delete(input);
        }
    }
}
