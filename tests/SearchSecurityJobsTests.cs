/*
 * Integration tests that drive the host's search, preview, content-indexing, folder-browse and
 * index-server endpoints through TestHost.Post and check the XML answers. Each test first writes
 * database rows with WebDbStore, then posts JSON documents to a core of the index server on the
 * configured port with Seed. Subclient and IndexServerCloud create the rows that tie a cloud to an
 * index server. Tests that add engine rows call RefreshEngineInfo afterwards, so the rows have to
 * exist before that call. The database and the index cores persist across the tests of the "host"
 * collection.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using DM2WebDB;
using DM2WebLib;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The search security, content-indexing, folder-browse and index-server lookup jobs (S5, S7, S8, S9, S14 in shared/jobs.md).</summary>
    [Collection("host")]
    public class SearchSecurityJobsTests
    {
        /// <summary>
        /// One static client is reused by every Seed call in the class.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// Built again on each access from the IndexServerPort setting; cores are addressed as
        /// IndexUrl plus "/" plus the core name.
        /// </summary>
        private static string IndexUrl => "http://127.0.0.1:" + dmConf.GetSetting("IndexServerPort", "") + "/solr";

        /// <summary>A subclient of client 4 indexed in its own cloud's core, which the admin may browse.</summary>
        private static int Subclient(string core)
        {
            // The cloud and core ids are each NewId plus 200000, so a NewId of 5 gives 200005.
            int cloudId = WebDbStore.NewId("indexServer", "cloudId") + 200000;
            int coreId = WebDbStore.NewId("collection", "coreId") + 200000;
            // The server URL stops at the port and carries no core path, because the collection
            // row below names the core. No status is set here, so the preview test marks this row
            // in service itself.
            WebDbStore.Insert("indexServer", "cloudId", cloudId, "clientId", 3, "clientName", "indexserver", "hostName", "127.0.0.1", "engineName", "indexserver", "url", "http://127.0.0.1:" + dmConf.GetSetting("IndexServerPort", ""), "engineType", 1, "role", "EDGE Drive", "version", "11.36");
            WebDbStore.Insert("cloud", "cloudId", cloudId, "name", core, "pseudoClientId", 3, "status", "e_OperationStatus_Success");
            WebDbStore.Insert("collection", "coreId", coreId, "cloudId", cloudId, "clientId", 3, "coreName", core);
            // The id returned by Insert is the value the tests write as APPID into seeded
            // documents, which links index documents to this subclient.
            int subclientId = WebDbStore.Insert("subclient", "clientId", 4, "name", core, "appTypeId", 29, "cloudId", cloudId, "coreId", coreId, "indexingClientType", 1);
            // Ties user 1 to the new subclient. The hidden subclient in the preview test gets no
            // such row.
            WebDbStore.Insert("association", "userId", 1, "entityType", 7, "entityId", subclientId, "permissions", "13");
            return subclientId;
        }

        /// <summary>
        /// Joins the JSON object strings into one JSON array and posts it to the core's update
        /// handler with commit=true, so the next request can already find the documents. With no
        /// docs it posts "[]".
        /// </summary>
        private static void Seed(string core, params string[] docs)
        {
            // Blocks on .Result twice, once for the response and once for its body, so the method
            // runs synchronously.
            string answer = client.PostAsync(IndexUrl + "/" + core + "/update?commit=true", new StringContent("[" + string.Join(",", docs) + "]", Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
            // A "status":0 in the index server's response header means the update succeeded; any
            // other answer fails the test at once.
            Assert.Contains("\"status\":0", answer);
        }

        [Fact]
        public void SecuredSearchQueryOfALocalUserTakesTheManagementServersDomain()
        {
            int sc = Subclient("w3s8local");
            string query = TestHost.Post("/SearchImpl/GetSecuredSearchQuery", "<SearchSecurityRequest><siteMode>3</siteMode><userName>admin</userName><appType>29</appType><subClientId>" + sc + "</subClientId></SearchSecurityRequest>");
            // The secured query limits APPID to the single subclient, so an sc of 12 yields
            // (APPID:("12")).
            Assert.Equal("<string>(APPID:(\"" + sc + "\"))</string>", query);
        }

        [Fact]
        public void DocumentPreviewShowsOnlyDocumentsOfSubclientsTheUserMayBrowse()
        {
            int sc = Subclient("w3s14prev");
            // Same client 4 as the visible subclient, but with no cloud, core or association row.
            int hidden = WebDbStore.Insert("subclient", "clientId", 4, "name", "w3s14hidden", "appTypeId", 29);
            // Both documents go into one core, so only the security filter separates them.
            Seed("w3s14prev", "{\"CONTENTID\":\"w3p-1\",\"APPID\":" + sc + ",\"content\":\"quarterly tax report\"}",
                "{\"CONTENTID\":\"w3p-2\",\"APPID\":" + hidden + ",\"content\":\"salary list\"}");
            // Reads back the cloudId that Subclient stored on the subclient row. Single throws
            // unless exactly one row matches.
            int cloudId = WebDbStore.Int(WebDbStore.Select("subclient", "id", sc).Single(), "cloudId");
            // Puts the index server in service and gives its cloud a role before the refresh, so
            // the engine map picks up the cloud.
            WebDbStore.Update("indexServer", new object[] { "cloudId", cloudId }, "status", "e_OperationStatus_Success");
            WebDbStore.Insert("cloudRole", "cloudId", cloudId, "roleId", 7);
            com.pelvevel.biz.common.AnalyticsEngineImpl.RefreshEngineInfo(com.pelvevel.biz.common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.REVIEWSET);
            // {0} takes the document id and {1} the cloud id.
            const string req = "<SearchIndexPreviewRequest><mode>3</mode><docid>{0}</docid><cloudId>{1}</cloudId><keyword>tax</keyword></SearchIndexPreviewRequest>";
            string preview = TestHost.Post("/ViewSourceWrapper/GetDocPreview", string.Format(req, "w3p-1", cloudId));
            // The answer arrives HTML-encoded, so it is decoded before matching the highlight
            // markup around the keyword.
            Assert.Contains("quarterly <b class=\"hl\">tax</b> report", System.Net.WebUtility.HtmlDecode(preview));
            // A document of a subclient the user may not browse yields an empty answer, not an
            // error.
            Assert.Equal("", TestHost.Post("/ViewSourceWrapper/GetDocPreview", string.Format(req, "w3p-2", cloudId)));
            Assert.Contains("quarterly <b class=\"hl\">tax</b> report", System.Net.WebUtility.HtmlDecode(TestHost.Post("/ViewSourceWrapper/GetContentPreview", string.Format(req, "w3p-1", cloudId))));
        }

        [Fact]
        public void ContentIndexingResultsOfALegacyEngineComeFromItsCloud()
        {
            const int cloudId = 207001, sc = 7001; // the legacy engine's rows the host holds from its start (tests/data)
            // Sets the failed-state value to "2", which matches cistate 2 in the seeded documents.
            // Upsert keeps a single row when the test runs again.
            WebDbStore.Upsert("globalParam", new object[] { "name", "CI_STATE_FAILED" }, "name", "CI_STATE_FAILED", "value", "2");
            // Only w3c-1 has both job 701 and cistate 2. w3c-2 is in job 701 but has state 1, and
            // w3c-3 has state 2 but belongs to job 702.
            Seed("w3s7core", "{\"CONTENTID\":\"w3c-1\",\"APPID\":" + sc + ",\"cijid\":701,\"cistate\":2,\"DATA_TYPE\":1,\"FILE_NAME\":\"failed.txt\"}",
                "{\"CONTENTID\":\"w3c-2\",\"APPID\":" + sc + ",\"cijid\":701,\"cistate\":1,\"DATA_TYPE\":1,\"FILE_NAME\":\"done.txt\"}",
                "{\"CONTENTID\":\"w3c-3\",\"APPID\":" + sc + ",\"cijid\":702,\"cistate\":2,\"DATA_TYPE\":1,\"FILE_NAME\":\"other.txt\"}");
            // {0} takes the body of jobIdList.
            string req = "<GetCIResultReq><cloudId>" + cloudId + "</cloudId><eCIResultType>CIStateFailed</eCIResultType><jobIdList>{0}</jobIdList><pagesize>10</pagesize></GetCIResultReq>";
            string found = TestHost.Post("/SearchWrapper/GetCIResults", string.Format(req, "<ccnJob><jobId>701</jobId></ccnJob>"));
            Assert.Contains("<errList />", found);
            Assert.Contains("<value>failed.txt</value>", found);
            Assert.DoesNotContain("done.txt", found);
            // An empty job list is answered with an error code instead of results.
            Assert.Contains("<errorCode>1001</errorCode>", TestHost.Post("/SearchWrapper/GetCIResults", string.Format(req, "")));
            // The count covers all three seeded documents, whatever their job or state.
            Assert.Contains("<totalHits>3</totalHits>", TestHost.Post("/SearchWrapper/GetDocumentCount", "<GetDocCountReq><cloudid>" + cloudId + "</cloudid></GetDocCountReq>"));
            // A cloud id with no engine behind it gets this message in place of a count.
            Assert.Contains("CIServer info is null", TestHost.Post("/SearchWrapper/GetDocumentCount", "<GetDocCountReq><cloudid>999999</cloudid></GetDocCountReq>"));
        }

        /// <summary>An index-server cloud of the given role in the engine map (cloud, role and server rows, all in service).</summary>
        private static int IndexServerCloud(string name, string role, int roleId)
        {
            int cloudId = WebDbStore.NewId("indexServer", "cloudId") + 200000;
            // Unlike Subclient, the URL includes the core name, and the row is put in service
            // directly.
            WebDbStore.Insert("indexServer", "cloudId", cloudId, "clientId", 3, "clientName", "indexserver", "hostName", "127.0.0.1", "engineName", name, "url", IndexUrl + "/" + name,
                "port", dmConf.GetSetting("IndexServerPort", ""), "engineType", 1, "version", "11.36", "status", "e_OperationStatus_Success");
            WebDbStore.Insert("cloud", "cloudId", cloudId, "name", name, "pseudoClientId", roleId, "status", "e_OperationStatus_Success");
            // Each call adds its own roleMaster row, so callers pass distinct roleIds even when
            // the role name is the same.
            WebDbStore.Insert("roleMaster", "roleId", roleId, "roleName", role, "roleVersion", role + " 1.0", "hidden", "0");
            WebDbStore.Insert("cloudRole", "cloudId", cloudId, "roleId", roleId);
            return cloudId;
        }

        [Fact]
        public void IndexServerLookupsAnswerFromTheEngineMap()
        {
            int exchange = IndexServerCloud("w3s9mail", "Exchange Index", 209001);
            int files = IndexServerCloud("w3s9files", "FileSystem Index", 209002), fs = IndexServerCloud("w3s8fs", "FileSystem Index", 209003);
            // Cuts fs's URL back to host and port, while the last assertion still expects
            // IndexUrl/w3s8fs, so the listed URL is not read straight from this row.
            WebDbStore.Update("indexServer", new object[] { "cloudId", fs }, "url", "http://127.0.0.1:" + dmConf.GetSetting("IndexServerPort", ""));
            // The collection and datasource rows reuse the cloud id fs as their own ids and name
            // the core w3s8fs.
            WebDbStore.Insert("collection", "coreId", fs, "cloudId", fs, "clientId", 3, "coreName", "w3s8fs", "sourceType", "FILE_SYSTEM", "subSourceType", "None", "datasourceId", fs);
            WebDbStore.Insert("datasource", "ci_id", fs, "ci_name", "w3s8fs", "cloud_id", fs, "core_name", "w3s8fs");
            // Must run after all the rows above are written, or the lookups below would not see
            // the new clouds.
            com.pelvevel.biz.common.AnalyticsEngineImpl.RefreshEngineInfo(com.pelvevel.biz.common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.REVIEWSET);
            const string req = "<SearchSecurityRequest><siteMode>3</siteMode><cloudId>{0}</cloudId></SearchSecurityRequest>";
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/IndexServerImpl/IsIndexServer", string.Format(req, files)));
            // An unknown cloud id answers false rather than an error.
            Assert.Equal("<boolean>false</boolean>", TestHost.Post("/IndexServerImpl/IsIndexServer", string.Format(req, 999999)));
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/ExchangeIndexServerImpl/IsExchangeIndexServer", string.Format(req, exchange)));
            // The file-system cloud counts as an index server but not as an Exchange one.
            Assert.Equal("<boolean>false</boolean>", TestHost.Post("/ExchangeIndexServerImpl/IsExchangeIndexServer", string.Format(req, files)));
            // The list lookups pass cloudId 0 and filter by role.
            string mail = TestHost.Post("/ExchangeIndexServerImpl/GetExchangeServers", string.Format(req, 0));
            Assert.Contains("<cloudID>" + exchange + "</cloudID>", mail);
            Assert.DoesNotContain("<cloudID>" + files + "</cloudID>", mail);
            string search = TestHost.Post("/IndexServerImpl/GetIndexServersForSearch", string.Format(req, 0));
            Assert.Contains("<cloudID>" + exchange + "</cloudID>", search);
            Assert.DoesNotContain("<cloudID>" + files + "</cloudID>", search);
            // Naming the FileSystem role in this setting makes the compliance search list return
            // the fs cloud.
            WebDbStore.Upsert("setting", new object[] { "name", "ComplianceSearchIndexServerRoles" }, "name", "ComplianceSearchIndexServerRoles", "value", "FileSystem Index");
            Assert.Contains("<cIServerURL>" + IndexUrl + "/w3s8fs</cIServerURL>", TestHost.Post("/SearchImpl/GetSearchIndexServerList", "<SearchSecurityRequest><searchReq><mode>COMPLIANCE</mode><userInformation><userName>admin</userName><userGuid>5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11</userGuid></userInformation>"
                + "<advSearchGrp><galaxyFilter><CVGalaxySecurityGroup><appIdList><int>11</int></appIdList></CVGalaxySecurityGroup></galaxyFilter></advSearchGrp></searchReq><cloudId>" + fs + "</cloudId></SearchSecurityRequest>"));
        }

        [Fact]
        public void FolderBrowseListsTheSubfoldersOfTheRootAndTheItemsOfAFolder()
        {
            int sc = Subclient("w3s5fold");
            // The dnName is used as the user name in the last request of this test.
            WebDbStore.Insert("user", "userId", 205001, "userName", "w3s5browser", "userGuid", "0D5B7C1E-5A5B-4C5D-8E5F-000000205001", "dnName", "CN=w3s5browser,DC=local");
            WebDbStore.Insert("association", "userId", 205001, "entityType", 7, "entityId", sc, "permissions", "13");
            // The C# text "\\\\data\\\\reports" is \\data\\reports in JSON, which the index stores
            // as \data\reports.
            Seed("w3s5fold", "{\"CONTENTID\":\"w3f-1\",\"APPID\":" + sc + ",\"CLIENTID\":4,\"DATA_TYPE\":1,\"CISTATE\":1,\"FILE_NAME\":\"a.txt\",\"FILE_FOLDER_PATH\":\"\\\\data\\\\reports\",\"filefolder_string\":\"\\\\data\\\\reports\"}",
                "{\"CONTENTID\":\"w3f-2\",\"APPID\":" + sc + ",\"CLIENTID\":4,\"DATA_TYPE\":1,\"CISTATE\":1,\"FILE_NAME\":\"b.txt\",\"FILE_FOLDER_PATH\":\"\\\\data\\\\tax\\\\2025\",\"filefolder_string\":\"\\\\data\\\\tax\\\\2025\"}",
                "{\"CONTENTID\":\"w3f-3\",\"APPID\":" + sc + ",\"CLIENTID\":4,\"DATA_TYPE\":1,\"CISTATE\":1,\"FILE_NAME\":\"c.txt\",\"FILE_FOLDER_PATH\":\"\\\\home\",\"filefolder_string\":\"\\\\home\"}");
            const string req = "<SearchBrowseRequest><subClient>4</subClient><type>filebrowser</type><rootFolder>{0}</rootFolder><userName>w3s5browser</userName><siteMode>3</siteMode></SearchBrowseRequest>";
            string folders = TestHost.Post("/SearchImpl/BrowseFolders", string.Format(req, "\\data"));
            // Only the direct children of \data are listed. 2025 lies one level deeper, and \home
            // is outside the root.
            Assert.Equal("<ArrayOfString><string>reports</string><string>tax</string></ArrayOfString>", folders);
            string tree = TestHost.Post("/SearchImpl/BrowseFolderData", string.Format(req, "\\data"));
            // fullPath drops the leading backslash, and the tree reaches the nested 2025 folder.
            Assert.Contains("<folderName>2025</folderName><fullPath>data\\tax\\2025</fullPath>", tree);
            Assert.DoesNotContain("home", tree);
            // An unknown root gives an empty array, not an error.
            Assert.Equal("<ArrayOfString />", TestHost.Post("/SearchImpl/BrowseFolders", string.Format(req, "\\nowhere")));
            // The mail documents use DATA_TYPE 2 and FOLDER_PATH in place of the file fields.
            Seed("w3s5fold", "{\"CONTENTID\":\"w3m-1\",\"APPID\":" + sc + ",\"CLIENTID\":4,\"DATA_TYPE\":2,\"CISTATE\":1,\"FILE_NAME\":\"hello.msg\",\"FOLDER_PATH\":\"\\\\Inbox\\\\work\",\"folder_string\":\"\\\\Inbox\\\\work\"}",
                "{\"CONTENTID\":\"w3m-2\",\"APPID\":" + sc + ",\"CLIENTID\":4,\"DATA_TYPE\":2,\"CISTATE\":1,\"FILE_NAME\":\"bye.msg\",\"FOLDER_PATH\":\"\\\\Inbox\\\\home\",\"folder_string\":\"\\\\Inbox\\\\home\"}");
            // This request still says filebrowser, yet GetFolders returns the mail folders under
            // \Inbox.
            string mail = TestHost.Post("/SearchImpl/GetFolders", string.Format(req, "\\Inbox"));
            Assert.Contains("<folderName>work</folderName><fullPath>Inbox\\work</fullPath>", mail);
            Assert.Contains("<folderName>home</folderName><fullPath>Inbox\\home</fullPath>", mail);
            // The mail browse keeps its emails-only query parameter (hidden mail left out) when languages are given too.
            const string flagged = "{{\"CONTENTID\":\"{0}\",\"APPID\":{1},\"CLIENTID\":4,\"DATA_TYPE\":2,\"CISTATE\":1,\"IS_VISIBLE\":\"{2}\","
                + "\"FOLDER_PATH\":\"\\\\Inbox\\\\{3}\"}}";
            // w3m-3 is hidden in folder "secret" and w3m-4 is visible in folder "open". The
            // doubled braces in the format string produce literal JSON braces.
            Seed("w3s5fold", string.Format(flagged, "w3m-3", sc, "false", "secret"), string.Format(flagged, "w3m-4", sc, "true", "open"));
            // A user of its own, so that the request is built afresh and not taken from this user's cache.
            WebDbStore.Insert("user", "userId", 205002, "userName", "w3s5mail", "userGuid", "0D5B7C1E-5A5B-4C5D-8E5F-000000205002", "dnName", "CN=w3s5mail");
            WebDbStore.Insert("association", "userId", 205002, "entityType", 7, "entityId", sc, "permissions", "13");
            // Reuses the file request but switches the type to emailbrowser, switches to the new
            // user and adds a languages list after siteMode.
            string withLanguage = TestHost.Post("/SearchImpl/BrowseFolderData", string.Format(req, "\\Inbox").Replace("filebrowser", "emailbrowser")
                .Replace("w3s5browser", "w3s5mail").Replace("</siteMode>", "</siteMode><languages><string>en</string></languages>"));
            Assert.Contains("<folderName>open</folderName>", withLanguage);
            Assert.DoesNotContain("secret", withLanguage);
            // Passes the DN as the user name and adds paging with start 0 and 10 rows. Only
            // hello.msg lies in \Inbox\work, hence one hit.
            string data = TestHost.Post("/SearchImpl/GetDataForFolder", string.Format(req, "\\Inbox\\work").Replace("w3s5browser", "CN=w3s5browser,DC=local").Replace("</siteMode>", "</siteMode><start>0</start><rows>10</rows>"));
            Assert.Contains("<totalHits>1</totalHits>", data);
            Assert.Contains("<value>hello.msg</value>", data);
        }
    }
}
