/*
 * Exercises the host's general job routes from outside. Each fact seeds rows with
 * WebDbStore.Insert, and sometimes documents in index-server cores, then posts XML bodies through
 * TestHost.Post, or TestHost.Send with an explicit authorization header. It then checks the XML
 * text that comes back, or the rows, core documents, mail files or log text that the call left
 * behind. The class is in the "host" xUnit collection, so its facts share the host, the store and
 * the index server with other classes of that collection and do not run in parallel with them.
 * Rows the store already holds are used as they stand, such as the users admin and reviewer,
 * client 4 and cloud 1. Ids unique to each fact (6701, 6801, 7001 and so on) keep the inserted
 * rows of one fact from matching the queries of another.
 */
using System.Linq;
using com.pelvevel.biz.host;
using DM2WebDB;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The general jobs (G in shared/jobs.md), called through the host's routes.</summary>
    [Collection("host")]
    public class GeneralJobsTests
    {
        /// <summary>A subclient of its own index-server cloud of the role; its core (made only when documents are given) holds the documents.</summary>
        private static IndexServerStandIn.SolrCore Indexed(int id, string role, int clientType, int appType, params JObject[] docs)
        {
            // One id serves as the subclient's own id, its cloudId and its coreId, so the
            // subclient, index-server and collection rows all join on that single number; only the
            // indexing client type and app type vary per caller.
            WebDbStore.Insert("subclient", "id", id, "clientId", 4, "name", "g" + id, "appTypeId", appType, "cloudId", id, "coreId", id, "indexingClientType", clientType);
            // The index-server row's url points at the port of the index server the host runs in
            // process, so a route that resolves this cloud reaches the core made below; the role
            // string is the same one the requests later send as roleName.
            WebDbStore.Insert("indexServer", "cloudId", id, "clientId", 3, "clientName", "indexserver", "hostName", "127.0.0.1", "engineName", "indexserver", "url", "http://127.0.0.1:" + Program.IndexServer.Port,
                "engineType", 1, "role", role, "version", "11.36", "status", "e_OperationStatus_Success");
            // The core name is derived from the id, for example 6702 gives gcore6702, the name the
            // EDGE test expects in its error text.
            WebDbStore.Insert("collection", "coreId", id, "cloudId", id, "clientId", 3, "coreName", "gcore" + id);
            // A core is fetched with true only when documents are given; with no documents none is
            // made and null is returned, which is why a subclient seeded without documents later
            // answers "No such core".
            IndexServerStandIn.SolrCore core = docs.Length > 0 ? Program.IndexServer.GetCore("gcore" + id, true) : null;
            // With an empty docs array the loop body never runs, so the null core is not
            // dereferenced.
            foreach (JObject doc in docs)
                core.Add(doc);
            return core;
        }

        [Fact]
        public void DataServiceRunsEachNamedProviderAndReportsUnknownOnes()
        {
            // This preference row is stored under the COMPLIANCE view and should come back from
            // the CustomPreference provider.
            WebDbStore.Insert("adminPref", "ViewId", "COMPLIANCE", "UserPrefName", "pageSize", "UserPrefValue", "50");
            // This row sits under a view id that no mode uses, so its name must not appear; that
            // is how the test shows that rows are filtered by view.
            WebDbStore.Insert("adminPref", "ViewId", "no-such-mode", "UserPrefName", "broken", "UserPrefValue", "1");
            // Two class names are requested in one call: a known provider and one that does not
            // exist, to show that the unknown name does not stop the known one from answering.
            string resp = TestHost.Post("/DataServiceImpl/GetData",
                "<DataServiceReq><className><string>CustomPreference</string><string>NoSuchProvider</string></className></DataServiceReq>");
            Assert.Contains("<prefName>pageSize</prefName>", resp);
            Assert.Contains("<prefValue>50</prefValue>", resp);
            Assert.DoesNotContain("broken", resp);
            // The unknown provider is reported by its expanded class name, the given name with an
            // Impl suffix under the dataService namespace, rather than failing the whole request.
            Assert.Contains("com.pelvevel.biz.dataService.NoSuchProviderImpl", resp);
        }

        [Fact]
        public void NameSuggestionPagesTheUsersAndGroupsStartingWithTheName()
        {
            // "RE" matches both accounts that begin with those letters, whatever their case; a
            // page size of 5 is larger than the two matches, so nothing is cut off.
            Assert.Equal("<ArrayOfString><string>reviewer</string><string>reviewers</string></ArrayOfString>",
                TestHost.Post("/NameSuggestion/GetSuggestion", "<GetSuggestionRequest><name>RE</name><offset>0</offset><pageSize>5</pageSize></GetSuggestionRequest>"));
            // Lower-case "re" with offset 1 skips the first match of the sorted result, which
            // leaves only the second of the two names.
            Assert.Equal("<ArrayOfString><string>reviewers</string></ArrayOfString>",
                TestHost.Post("/NameSuggestion/GetSuggestion", "<GetSuggestionRequest><name>re</name><offset>1</offset><pageSize>5</pageSize></GetSuggestionRequest>"));
        }

        [Fact]
        public void UpdateSessionHoldsOnlyForAStoredSession()
        {
            // Only this key is stored; the update route answers true just when the key it is given
            // exists as a session row.
            WebDbStore.Insert("session", "key", "session-77", "UserGuid", "5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11");
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/DM2Session/UpdateSession", "<UpdateSessionRequest><key>session-77</key></UpdateSessionRequest>"));
            // A key one digit away from the stored one is unknown, so the answer is false and no
            // session is made.
            Assert.Equal("<boolean>false</boolean>", TestHost.Post("/DM2Session/UpdateSession", "<UpdateSessionRequest><key>session-78</key></UpdateSessionRequest>"));
        }

        [Fact]
        public void SaveSearchPreferenceStoresTheLastValueForAKnownParameter()
        {
            // Insert returns the new row's id, and the preference lookup below uses that id rather
            // than the ID column value written here.
            int paramId = WebDbStore.Insert("searchParameter", "ID", "41", "Name", "FileOwner");
            string saved = TestHost.Post("/SearchPreference/SaveSearchPeference",
                "<SearchParamPreference><paramName>FileOwner</paramName><userGuid>G-1</userGuid><preferredValue><values><string>alice</string><string>bob</string></values></preferredValue></SearchParamPreference>");
            // Success comes back as the text True wrapped in the same values list shape as the
            // request.
            Assert.Contains("<values><string>True</string></values>", saved);
            // The preference holds one value per parameter and user: of the two values sent, the
            // stored one is the last.
            Assert.Equal("bob", WebDbStore.Value("searchParamPreference", "value", "paramId", paramId.ToString(), "userGuid", "G-1"));
            // A parameter name with no searchParameter row cannot be saved, and the route answers
            // False in the same shape instead of raising an error.
            Assert.Contains("<values><string>False</string></values>", TestHost.Post("/SearchPreference/SaveSearchPeference",
                "<SearchParamPreference><paramName>NoSuchParameter</paramName><userGuid>G-1</userGuid><preferredValue><values><string>x</string></values></preferredValue></SearchParamPreference>"));
        }

        [Fact]
        public void WebReportsHandsTheCallersRequestToTheReportEngine()
        {
            // The header token names user 2. The request travels as escaped XML text, so the
            // handler receives the unescaped string, which is 14 characters long.
            string report = TestHost.Send("/WebReports/WebReports_GenericHandler", "QSDK tok-reviewer-2",
                "<GenericHandlerRequest><request>&lt;Report id=7/&gt;</request><requestType>3</requestType></GenericHandlerRequest>").Content.ReadAsStringAsync().Result;
            // The engine is shown the caller's user id from the token, the request type as sent
            // and the length of the unescaped request: counting the characters of "<Report id=7/>"
            // gives 14.
            Assert.Contains("requestType=\"3\" userId=\"2\" requestLength=\"14\"", report);
        }

        [Fact]
        public void UserPreferencesOfSeveralUsersAreReadByName()
        {
            // The two users each have their own value for the same preference name; the reviewer
            // also has a second name, which the request below does not ask for.
            WebDbStore.Insert("userPref", "UserName", "admin", "Name", "g4Density", "Value", "compact", "UserGUID", "5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11");
            WebDbStore.Insert("userPref", "UserName", "reviewer", "Name", "g4Density", "Value", "roomy", "UserGUID", "9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22");
            WebDbStore.Insert("userPref", "UserName", "reviewer", "Name", "g4Language", "Value", "de", "UserGUID", "9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22");
            // Several user GUIDs are asked at once, with a single preference name, so one value
            // per user should come back and nothing for other names.
            string prefs = TestHost.Post("/UserPreferences/getUserPreferences", "<GetUserPreferenceReq><userGUIDs><string>5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11</string>"
                + "<string>9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22</string></userGUIDs><prefNames><string>g4Density</string></prefNames></GetUserPreferenceReq>");
            Assert.Contains("<prefValue>compact</prefValue>", prefs);
            Assert.Contains("<prefValue>roomy</prefValue>", prefs);
            Assert.DoesNotContain("g4Language", prefs);
            // These two rows have the same user and name and differ only in their Setting column,
            // so only a view filter can pick one of them.
            WebDbStore.Insert("userPref", "UserName", "reviewer", "Name", "g4Pane", "Value", "end-user-pane", "Setting", "E1D2C3B4-A596-4877-8899-AABBCCDD0001", "UserGUID", "9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22");
            WebDbStore.Insert("userPref", "UserName", "reviewer", "Name", "g4Pane", "Value", "compliance-pane", "Setting", "E1D2C3B4-A596-4877-8899-AABBCCDD0002", "UserGUID", "9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22");
            // With viewName EndUser, the row whose Setting ends in 0001 is returned and the one
            // ending in 0002 is left out.
            prefs = TestHost.Post("/UserPreferences/getUserPreferences", "<GetUserPreferenceReq><userGUIDs><string>9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22</string></userGUIDs>"
                + "<prefNames><string>g4Pane</string></prefNames><viewName>EndUser</viewName></GetUserPreferenceReq>");
            Assert.Contains("<prefValue>end-user-pane</prefValue>", prefs);
            Assert.DoesNotContain("compliance-pane", prefs);
        }

        [Fact]
        public void EdgeContentIndexingEndsAfterItsLastBatchAndOnAnIndexServerError()
        {
            // Builds a document in the state that content indexing picks up (CISTATE 1), tied to
            // app 6701 and to an archive-file location, with a content id equal to the document
            // id.
            JObject Doc(string id) => new JObject { ["id"] = id, ["CONTENTID"] = id, ["APPID"] = "6701", ["CISTATE"] = "1", ["AFILEID"] = "6102", ["AFILEOFFSET"] = "0", ["FILE_NAME"] = id + ".txt",
                ["COMMCELLNO"] = "1", ["CV_TURBO_GUID"] = "T-" + id, ["CI_STATUS"] = "0", ["DATA_TYPE"] = "1" };
            JObject other = Doc("o-1");
            // Moving this document to another app id means indexing subclient 6701 must skip it
            // although it sits in the same core.
            other["APPID"] = "6799";
            // The core's unique key is set to CONTENTID, so documents added later by content id
            // replace or match on that field.
            Indexed(6701, "EDGE Drive", 16, 29, Doc("e-1"), Doc("e-2"), other).UniqueKey = "CONTENTID";
            // Subclient 6702 gets its rows but no documents, so no core named gcore6702 exists.
            Indexed(6702, "EDGE Drive", 16, 29);
            const string req = "<IndexContentRequest><roleName>EDGE Drive</roleName><request><appId><subclientId>{0}</subclientId></appId></request></IndexContentRequest>";
            // The first run indexes the two documents of app 6701, e-1 and e-2; o-1 belongs to app
            // 6799 and is neither a success nor a failure.
            Assert.Contains("<ciSuccessItems>2</ciSuccessItems><ciFailedItems>0</ciFailedItems>", TestHost.Post("/IndexBasedCI/IndexContent", string.Format(req, 6701)));
            // A second run over the same subclient finds nothing left to index, which shows that a
            // finished batch ends the job instead of repeating it.
            Assert.Contains("<ciSuccessItems>0</ciSuccessItems>", TestHost.Post("/IndexBasedCI/IndexContent", string.Format(req, 6701)));
            // An index-server error is passed through to the caller with the missing core's name
            // rather than being counted as failed items.
            Assert.Contains("No such core: gcore6702", TestHost.Post("/IndexBasedCI/IndexContent", string.Format(req, 6702)));
            // A temp file with a random name keeps parallel or repeated runs from reading each
            // other's text.
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "g11-" + System.Guid.NewGuid().ToString("N") + ".txt");
            System.IO.File.WriteAllText(file, "Board minutes: approve the budget.");
            // Items are read from the file given as itemPath, with indexing flag 8; the guid is
            // filled in per item through the {0} slot.
            string item = "<CVCentralIndexItem><guid>{0}</guid><itemPath>" + file + "</itemPath><indexingFlag>8</indexingFlag></CVCentralIndexItem>";
            // Three items are sent: e-3 reads its file and succeeds, the item with an empty guid
            // fails, and e-4 points at a path with ".missing" appended that does not exist and
            // fails, giving 1 success and 2 failures.
            Assert.Contains("<ciSuccessItems>1</ciSuccessItems><ciFailedItems>2</ciFailedItems>", TestHost.Post("/IndexBasedCI/IndexContentFromFile",
                "<IndexContentRequest><roleName>EDGE Drive</roleName><request><appId><subclientId>6701</subclientId></appId><indexItems>" + string.Format(item, "e-3") + string.Format(item, "")
                + string.Format(item, "e-4").Replace(file, file + ".missing") + "</indexItems></request></IndexContentRequest>"));
            // A failed item must not leave a document behind in the core.
            Assert.DoesNotContain(Program.IndexServer.GetCore("gcore6701", false).Snapshot(), d => (string)d["CONTENTID"] == "e-4");
            // The indexed document stores the file's whole text in its content field, read back by
            // CONTENTID from a fresh snapshot of the core.
            Assert.Equal("Board minutes: approve the budget.", (string)Program.IndexServer.GetCore("gcore6701", false).Snapshot().Single(d => (string)d["CONTENTID"] == "e-3")["content"]);
        }

        [Fact]
        public void ExchangeRetentionHidesOldMailOfTheMailboxesNotSkipped()
        {
            // Builds a visible mail document (DATA_TYPE 2) of app 6703 for a mailbox owner, with
            // the given received time.
            JObject Mail(string id, string owner, string received) => new JObject { ["id"] = id, ["DATA_TYPE"] = "2", ["CISTATE"] = "1", ["IS_VISIBLE"] = "true", ["EMAIL_RECEIVED_TIME"] = received,
                ["CVOWNER"] = owner, ["APPID"] = "6703" };
            // Two mails are far older than 30 days, one in each mailbox; the third has a receive
            // time of now, so a 30-day rule cannot reach it.
            IndexServerStandIn.SolrCore core = Indexed(6703, "Exchange Index", 19, 137, Mail("m-1", "MBX-A", "2020-01-05T00:00:00Z"), Mail("m-2", "MBX-B", "2020-01-05T00:00:00Z"),
                Mail("m-3", "MBX-B", System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")));
            // The rule keeps 30 days, and its retention GUID names MBX-A, which the rule leaves
            // out; mail of the other mailboxes in the core is checked against the age limit.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/ProcessExchangeIdxRetentionRules", "<CVExchangeIndexItemReq><appId><subclientId>6703</subclientId></appId>"
                + "<user><userGUID>MBX-A</userGUID></user><indexItems><CVCentralIndexItem><customProperties><nameValues><NameValueMap><name>IDX_RETENTION_DAYS</name><value>30</value></NameValueMap>"
                + "<NameValueMap><name>IDX_RETENTION_GUID</name><value>MBX-A</value></NameValueMap></nameValues></customProperties></CVCentralIndexItem></indexItems></CVExchangeIndexItemReq>"));
            // Only m-2 is hidden: it is old and not in MBX-A. m-1 is old but in the skipped
            // mailbox, and m-3 is recent. A hidden document holds the upper-case text FALSE, while
            // untouched ones keep true.
            Assert.Equal(new[] { "m-1 true", "m-2 FALSE", "m-3 true" }, core.Snapshot().Select(d => d["id"] + " " + d["IS_VISIBLE"]).OrderBy(x => x));
            // A further rule criterion selects the mail it names; deletion-time retention (type 1) hides old deleted mail (data type 2).
            JObject inbox = Mail("m-4", "MBX-C", "2020-01-05T00:00:00Z"), sent = Mail("m-5", "MBX-C", "2020-01-05T00:00:00Z");
            JObject deleted = Mail("d-1", "MBX-C", "2020-01-05T00:00:00Z");
            inbox["FOLDER"] = "Inbox";
            sent["FOLDER"] = "Sent";
            // CISTATE 3333 together with a deletion time long before now is what marks this mail
            // as deleted for the deletion-time rule below.
            deleted["CISTATE"] = "3333";
            deleted["DATE_DELETED"] = "2020-02-05T00:00:00Z";
            foreach (JObject doc in new[] { inbox, sent, deleted })
                core.Add(doc);
            // The template takes the retention op type and any extra name/value criteria; days and
            // skipped GUID are the same as in the first call.
            const string rule = "<CVExchangeIndexItemReq><appId><subclientId>6703</subclientId></appId><retentionOpType>{0}</retentionOpType>"
                + "<user><userGUID>MBX-A</userGUID></user><indexItems><CVCentralIndexItem><customProperties><nameValues>"
                + "<NameValueMap><name>IDX_RETENTION_DAYS</name><value>30</value></NameValueMap><NameValueMap><name>IDX_RETENTION_GUID</name>"
                + "<value>MBX-A</value></NameValueMap>{1}</nameValues></customProperties></CVCentralIndexItem></indexItems></CVExchangeIndexItemReq>";
            // An extra FOLDER criterion narrows the receive-time rule (op type 0) to Inbox mail,
            // so the Sent mail of the same age is kept.
            string folder = "<NameValueMap><name>FOLDER</name><value>Inbox</value></NameValueMap>";
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/ProcessExchangeIdxRetentionRules", string.Format(rule, 0, folder)));
            // Op type 1 with no extra criterion hides only the deleted mail; m-5 stays visible
            // because it was never marked deleted.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/ProcessExchangeIdxRetentionRules", string.Format(rule, 1, "")));
            Assert.Equal(new[] { "d-1 FALSE", "m-4 FALSE", "m-5 true" }, core.Snapshot().Where(d => (string)d["CVOWNER"] == "MBX-C")
                .Select(d => d["id"] + " " + d["IS_VISIBLE"]).OrderBy(x => x));
        }

        [Fact]
        public void MessageRouterCallsTheMethodItsMapNames()
        {
            // The typed arguments are a string and two ints, the same name, offset and page size
            // that the name suggestion route takes; the router passes them on in order.
            const string args = "<methodArgs xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                + "<anyType xsi:type=\"xsd:string\">adm</anyType><anyType xsi:type=\"xsd:int\">0</anyType><anyType xsi:type=\"xsd:int\">5</anyType></methodArgs>";
            // The context and action ids pick the AddressBook GetSuggestion method from the
            // message map, so "adm" returns the admin account just as a direct suggestion call
            // would.
            string routed = TestHost.Post("/MessageRouter/RouteMessage",
                "<RouteMessageRequest><contextId>AddressBook</contextId><actionId>GetSuggestion</actionId>" + args + "</RouteMessageRequest>");
            Assert.Contains("<string>admin</string>", routed);
            // An action id with no map entry gets the error text in the response body; the body is
            // read from Send's raw response as sent for the Admin caller.
            Assert.Contains("Unable to find appropriate message map", TestHost.Send("/MessageRouter/RouteMessage", TestHost.Admin,
                "<RouteMessageRequest><contextId>AddressBook</contextId><actionId>NoSuchAction</actionId>" + args + "</RouteMessageRequest>").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void QueueKeepsMessagesUntilTheyAreDeleted()
        {
            // One template serves every queue call; the fields a call does not use are sent empty.
            const string q = "<QueueMessageRequest><queueName>ciq</queueName><id>{0}</id><message>{1}</message></QueueMessageRequest>";
            // Adding to queue ciq answers with error code 0; messages are kept under the ids they
            // are given.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/ActiveMQHandler/AddMessage", string.Format(q, "k1", "first")));
            TestHost.Post("/ActiveMQHandler/AddMessage", string.Format(q, "k2", "second"));
            // GetMessage returns the message stored under the id and does not remove it, since
            // both messages are still listed next.
            Assert.Equal("<string>first</string>", TestHost.Post("/ActiveMQHandler/GetMessage", string.Format(q, "k1", "")));
            // GetMessages with no id returns every message in the queue, in the order it was
            // added.
            Assert.Equal("<ArrayOfString><string>first</string><string>second</string></ArrayOfString>", TestHost.Post("/ActiveMQHandler/GetMessages", string.Format(q, "", "")));
            TestHost.Post("/ActiveMQHandler/DeleteMessage", string.Format(q, "k1", ""));
            // After k1 is deleted, only the second message remains.
            Assert.Equal("<ArrayOfString><string>second</string></ArrayOfString>", TestHost.Post("/ActiveMQHandler/GetMessages", string.Format(q, "", "")));
            // Deleting an id that is already gone still answers with an error code element rather
            // than an empty or failed response.
            Assert.Contains("<errorCode>", TestHost.Post("/ActiveMQHandler/DeleteMessage", string.Format(q, "k1", "")));
        }

        [Fact]
        public void DataSourceOfASubclientComesWithItsIndexServer()
        {
            // Data source 901 lives in cloud 1 and is tied to subclient 3901 only through the
            // property row below.
            WebDbStore.Insert("datasource", "ci_id", "901", "ci_name", "contracts", "actual_core_name", "contracts", "cloud_id", "1");
            WebDbStore.Insert("datasourceProp", "datasourceId", "901", "name", "subclientid", "value", "3901");
            const string sub = "<SubClientRequest><subClientId>{0}</subClientId></SubClientRequest>";
            // The subclient id is found through the datasourceProp name "subclientid" and its
            // value, which yields data source 901.
            Assert.Equal("<int>901</int>", TestHost.Post("/DataSourceImpl/GetDataSourceIdForSubClient", string.Format(sub, 3901)));
            Assert.Equal("<string>contracts</string>", TestHost.Post("/DataSourceImpl/GetDataSourceNameForSubClient", string.Format(sub, 3901)));
            string servers = TestHost.Post("/DataSourceImpl/GetDataSourceBySubClient", string.Format(sub, 3901));
            // The server URL for the data source is built from the IndexServerPort setting, so the
            // expected text reads the same setting rather than a fixed port.
            Assert.Contains("<cIServerURL>http://127.0.0.1:" + DM2WebLib.dmConf.GetSetting("IndexServerPort", "") + "</cIServerURL>", servers);
            // A subclient with no data source gives id 0, not an error.
            Assert.Equal("<int>0</int>", TestHost.Post("/DataSourceImpl/GetDataSourceIdForSubClient", string.Format(sub, 3999)));
            // Asked at once with unknown subclients, whose misses reload the map, the known one is still found every time.
            string[] ids = new string[1600];
            // 1600 requests on up to 8 threads alternate by index: even indexes ask for unknown
            // subclient 3999 and odd ones for 3901, so lookups of the known id run while misses
            // are happening.
            System.Threading.Tasks.Parallel.For(0, ids.Length, new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = 8 },
                i => ids[i] = TestHost.Post("/DataSourceImpl/GetDataSourceIdForSubClient", string.Format(sub, i % 2 == 0 ? 3999 : 3901)));
            // The Where overload with an index keeps only the odd slots, the 800 requests for
            // 3901, and each one must still return 901.
            Assert.All(ids.Where((id, i) => i % 2 == 1), id => Assert.Equal("<int>901</int>", id));
        }

        [Fact]
        public void SendEmailWritesTheTemplateMailForEachRecipientList()
        {
            // The mail folder comes from the MailFolder setting, falling back to "Mail"; mail is
            // written there as files instead of being sent.
            string folder = DM2WebLib.dmConf.GetFolderSetting("MailFolder", "Mail");
            // Files left by other tests are counted first so that only this call's new file is
            // checked; a folder not yet created counts as 0.
            int before = System.IO.Directory.Exists(folder) ? System.IO.Directory.GetFiles(folder).Length : 0;
            // Template 7 with two recipients and one token value should produce one mail file, not
            // one file per recipient.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/EmailUtil/SendEmail",
                "<SendEmailTemplateMailRequest><templateTypeId>7</templateTypeId><toEmails><string>a@example.com</string><string>b@example.com</string></toEmails>"
                + "<tokenValues><NameValue><name>CLIENT</name><value>fileserver1</value></NameValue></tokenValues></SendEmailTemplateMailRequest>"));
            string[] mails = System.IO.Directory.GetFiles(folder);
            Assert.Equal(before + 1, mails.Length);
            // The single file lists both recipients on one To line, separated by a comma and
            // space, and fills the CLIENT token with its value.
            Assert.Contains(mails, m => System.IO.File.ReadAllText(m).Contains("To: a@example.com, b@example.com") && System.IO.File.ReadAllText(m).Contains("CLIENT: fileserver1"));
            // With no recipients the call fails with error code 1, and the file count below shows
            // that nothing was written.
            Assert.Contains("<errorCode>1</errorCode>", TestHost.Post("/EmailUtil/SendEmail", "<SendEmailTemplateMailRequest><templateTypeId>7</templateTypeId></SendEmailTemplateMailRequest>"));
            Assert.Equal(before + 1, System.IO.Directory.GetFiles(folder).Length);
            // The wrapper template marks where the title and the content go; together with the
            // console URL and the sender, these global parameters are what the notification reads.
            WebDbStore.Insert("globalParam", "name", "WebserverEmailMessageTemplate", "value", "<h1>$MESSAGE_TITLE</h1>$MESSAGE_CONTENT");
            WebDbStore.Insert("globalParam", "name", "WebConsoleURL", "value", "http://console.lab/webconsole/clientDetails/4");
            WebDbStore.Insert("globalParam", "name", "EVSMTPSender", "value", "admin@lab.example");
            // The sync-list notification for client 4 answers true and writes a mail linking to
            // that client's synced-client page, with the client id taken from the request.
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/EmailUtil/NotifySyncBlackList", "<NotifySyncBlackListRequest><clientID>4</clientID><subclientId>11</subclientId></NotifySyncBlackListRequest>"));
            Assert.Contains(System.IO.Directory.GetFiles(folder), m => System.IO.File.ReadAllText(m).Contains("To: admin@example.com") && System.IO.File.ReadAllText(m).Contains("syncedClientList.jsp?clientId=4"));
        }

        [Fact]
        public void AdvancedSearchGroupsOfAViewWithTheirOperators()
        {
            // Group 31 has two inter-group operators and max count 3; group 32 has an empty
            // inter-group list, to show that an empty value does not break the listing.
            WebDbStore.Insert("advSearchGroup", "viewName", "legal", "GroupID", "31", "GroupName", "Dates", "InterGroupOperators", "AND,OR", "IntraGroupOperators", "OR", "MaxCount", "3");
            WebDbStore.Insert("advSearchGroup", "viewName", "legal", "GroupID", "32", "GroupName", "People", "InterGroupOperators", "", "IntraGroupOperators", "AND", "MaxCount", "5");
            // Group id 0 stands for every group of the view, so both groups come back together
            // with their max counts.
            string all = TestHost.Post("/AdvanceSearchCriteria/GetAdvSearchGroupData", "<GetAdvanceSearchGroupDataReq><groupId>0</groupId><ViewName>legal</ViewName></GetAdvanceSearchGroupDataReq>");
            Assert.Contains("<groupName>Dates</groupName>", all);
            Assert.Contains("<groupName>People</groupName>", all);
            Assert.Contains("<maxCount>3</maxCount>", all);
            // A nonzero group id limits the answer to that one group of the view.
            string one = TestHost.Post("/AdvanceSearchCriteria/GetFiltersGroupFields", "<GetAdvanceSearchGroupDataReq><groupId>32</groupId><ViewName>legal</ViewName></GetAdvanceSearchGroupDataReq>");
            Assert.Contains("<groupName>People</groupName>", one);
            Assert.DoesNotContain("Dates", one);
        }

        [Fact]
        public void AnalyticsEngineNamesTheCloudOfTheIndexServer()
        {
            // Cloud 1 is already in the store and its index server's client name is returned.
            Assert.Equal("<string>indexserver</string>", TestHost.Post("/AnalyticsEngineImpl/GetCloudNameByCloudId", "<CloudRequest><cloudId>1</cloudId></CloudRequest>"));
            // An unknown cloud id returns no name; the test checks only that the known name is
            // absent, not the exact shape of the reply.
            Assert.DoesNotContain("indexserver", TestHost.Post("/AnalyticsEngineImpl/GetCloudNameByCloudId", "<CloudRequest><cloudId>77</cloudId></CloudRequest>"));
        }

        [Fact]
        public void ObjectServersFoldRowsIntoClientsAppTypesAndSubclients()
        {
            // Three rows share client 4 and app type 29; subclient 11 appears twice with different
            // content paths and subclient 12 once.
            WebDbStore.Insert("objectServer", "serviceType", "9", "ccn", "1", "id", "4", "name", "fileserver1", "clientHostName", "127.0.0.1", "appTypeId", "29", "suid", "11", "subName", "docs", "content", "/data/docs");
            WebDbStore.Insert("objectServer", "serviceType", "9", "ccn", "1", "id", "4", "name", "fileserver1", "clientHostName", "127.0.0.1", "appTypeId", "29", "suid", "11", "subName", "docs", "content", "/data/more");
            WebDbStore.Insert("objectServer", "serviceType", "9", "ccn", "1", "id", "4", "name", "fileserver1", "clientHostName", "127.0.0.1", "appTypeId", "29", "suid", "12", "subName", "mail", "content", "/data/mail");
            string tree = TestHost.Post("/ObjectServer/GetObjectServers", "<GetObjectServersRequest><serviceType>9</serviceType></GetObjectServersRequest>");
            // The rows fold into one BrowseClient, because they share a client.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(tree, "<BrowseClient>"));
            Assert.Contains("/data/docs", tree);
            Assert.Contains("/data/more", tree);
            Assert.Contains("/data/mail", tree);
            // The two rows of subclient 11 merge into one SubClient that holds both paths, so
            // there are two SubClient elements for three rows.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(tree, "<SubClient>").Count);
        }

        [Fact]
        public void StoreAppsAreListedToTheirOwnerOrAllWhenPublicAndDeletedOnlyByTheirOwner()
        {
            // This header token identifies user 2, the reviewer; TestHost.Post calls go out as its
            // default caller.
            const string reviewer = "QSDK tok-reviewer-2";
            // A public app made by the reviewer should be seen by other users.
            string shared = TestHost.Send("/StoreAppHandler/SetCVApp", reviewer, "<StoreAppReq><app><appName>g20-shared</appName><isPublic>true</isPublic></app></StoreAppReq>").Content.ReadAsStringAsync().Result;
            // An app sent without isPublic is private to the caller that made it.
            string own = TestHost.Post("/StoreAppHandler/SetCVApp", "<StoreAppReq><app><appName>g20-own</appName></app></StoreAppReq>");
            // The new app's id is pulled from the response; the next assertion shows the two saves
            // were given different ids.
            string appId = System.Text.RegularExpressions.Regex.Match(own, "<appId>(\\d+)</appId>").Groups[1].Value;
            Assert.NotEqual(appId, System.Text.RegularExpressions.Regex.Match(shared, "<appId>(\\d+)</appId>").Groups[1].Value);
            // The reviewer's list holds the public app but not the default caller's private one.
            string seen = TestHost.Send("/StoreAppHandler/GetCVApps", reviewer, "<StoreAppRequest />").Content.ReadAsStringAsync().Result;
            Assert.Contains("<appName>g20-shared</appName>", seen);
            Assert.DoesNotContain("g20-own", seen);
            // The owner asking by app id gets its private app back.
            Assert.Contains("<appName>g20-own</appName>", TestHost.Post("/StoreAppHandler/GetCVApps", "<StoreAppRequest><appId>" + appId + "</appId></StoreAppRequest>"));
            const string app = "<StoreAppRequest><appId>{0}</appId></StoreAppRequest>";
            // A delete by a user who is not the owner is refused with error code 2, and the app
            // stays in place.
            Assert.Contains("<errorCode>2</errorCode>", TestHost.Send("/StoreAppHandler/DeleteCVApp", reviewer, string.Format(app, appId)).Content.ReadAsStringAsync().Result);
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/StoreAppHandler/DeleteCVApp", string.Format(app, appId)));
            // After the owner deletes it, the private app no longer appears in the owner's own
            // list.
            Assert.DoesNotContain("g20-own", TestHost.Post("/StoreAppHandler/GetCVApps", "<StoreAppRequest />"));
        }

        [Fact]
        public void JobStatusListsTheUsersJobsAndKillsARunningOne()
        {
            // The first argument is the user the job belongs to: two jobs for user 1 and one for
            // user 2, all starting as Running.
            int first = dmJob.SubmitJob(1, 0, "Restore"), second = dmJob.SubmitJob(1, 0, "Download"), others = dmJob.SubmitJob(2, 0, "Restore");
            const string user = "<userInfo><userGuid>5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11</userGuid></userInfo>";
            // This GUID's listing returns user 1's two jobs and leaves out user 2's.
            string list = TestHost.Post("/JobStatus/getJobStatusList", "<JobStatusRequest>" + user + "</JobStatusRequest>");
            Assert.Contains("<jobId>" + first + "</jobId>", list);
            Assert.Contains("<jobId>" + second + "</jobId>", list);
            Assert.DoesNotContain("<jobId>" + others + "</jobId>", list);
            Assert.Contains("<status>Running</status>", list);
            // The kill request runs through the same list route, with isKillRequest set and the
            // job's id and current status.
            string killed = TestHost.Post("/JobStatus/getJobStatusList", "<JobStatusRequest><isKillRequest>true</isKillRequest><jobDetails><jobId>" + first
                + "</jobId><status>EJOB_STATUS_RUNNING</status></jobDetails>" + user + "</JobStatusRequest>");
            Assert.Contains("successfully killed", killed);
            // A successful kill changes the stored job status to Killed, not only the text of the
            // response.
            Assert.Equal("Killed", WebDbStore.Value("job", "status", "job_id", first));
            // The other user's GUID cannot kill user 1's job; the request fails and the row stays
            // Running.
            Assert.Contains("Kill Job Request Failed", TestHost.Post("/JobStatus/getJobStatusList", "<JobStatusRequest><isKillRequest>true</isKillRequest><jobDetails><jobId>" + second
                + "</jobId><status>EJOB_STATUS_RUNNING</status></jobDetails><userInfo><userGuid>9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22</userGuid></userInfo></JobStatusRequest>"));
            Assert.Equal("Running", WebDbStore.Value("job", "status", "job_id", second));
            // A request without any user info returns an error list instead of a job list.
            Assert.Contains("<errList><Error>", TestHost.Post("/JobStatus/getJobStatusList", "<JobStatusRequest><siteMode>CLASSIC</siteMode></JobStatusRequest>"));

            // The source container (entity type 3) and the destination (entity type 4) both belong
            // to the user, so the download can move items from one to the other.
            WebDbStore.Insert("container", "containerId", 6801, "containerGuid", "G8-6801", "containerName", "g8-review", "entityType", 3, "userGuid", "5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11");
            WebDbStore.Insert("container", "containerId", 6802, "containerGuid", "G8-6802", "containerName", "g8-download", "entityType", 4, "userGuid", "5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11");
            // The download names one result item and returns the job it started; it also records
            // the item as a result-set row under the source container.
            string download = TestHost.Post("/ComplianceDownloadManager/Download", "<RestoreManagerRequest><request><complianceData><restoreType>2</restoreType><mode>COMPLIANCE</mode>"
                + "<originatingContainer><containerId>6801</containerId><containerGuid>G8-6801</containerGuid></originatingContainer><destContainer><containerId>6802</containerId><containerGuid>G8-6802</containerGuid></destContainer>"
                + "</complianceData><listOfItems><resultItem><GResultItem><aFileId>6801</aFileId><aFileOffset>0</aFileOffset><appId>11</appId><appType>33</appType><commcellNo>2</commcellNo><documentId>g8-a</documentId>"
                + "<fileName>g8-a.txt</fileName></GResultItem></resultItem></listOfItems></request></RestoreManagerRequest>");
            // Turns the source container's result-set rows into the string list that the sync
            // request expects, one element per row id.
            string items = string.Concat(WebDbStore.Select("resultSetItem", "containerGuid", "G8-6801").Select(i => "<string>" + WebDbStore.Str(i, "ID") + "</string>"));
            Assert.Contains("<jobId>", download);
            // Syncing those ids reports exactly one record, the single item the download added.
            Assert.Contains("Total number of record retrieve : [1]", Synced(items));
            // An id with no result-set row gives a count of zero, which shows that the count comes
            // from the ids sent.
            Assert.Contains("Total number of record retrieve : [0]", Synced("<string>999999</string>"));
            // The download's job, ended by its completion call, is not killed again.
            string ended = System.Text.RegularExpressions.Regex.Match(download, "<jobId>(\\d+)</jobId>").Groups[1].Value;
            // The completion callback finishes the download's job, so the kill below has nothing
            // running to stop.
            TestHost.Post("/DownloadManager/OnDownloadJobComplete", "<RestoreManagerRequest><callback><jobId>" + ended
                + "</jobId></callback></RestoreManagerRequest>");
            Assert.Contains("Kill Job Request Failed", TestHost.Post("/JobStatus/getJobStatusList", "<JobStatusRequest><isKillRequest>true</isKillRequest>"
                + "<jobDetails><jobId>" + ended + "</jobId><status>EJOB_STATUS_RUNNING</status></jobDetails>" + user + "</JobStatusRequest>"));
            // The job stays Completed: the failed kill does not overwrite it with Killed.
            Assert.Equal("Completed", WebDbStore.Value("job", "status", "job_id", ended));
        }

        // What the job-status sync of the result-set items wrote to the log.
        private static string Synced(string resultSetIds)
        {
            // The log file's length is read before the call so that only what this sync writes is
            // returned, and not earlier log text.
            string log = com.pelvevel.biz.legacy.GlobalInitializer.getLogger().LogFilePath;
            long from = new System.IO.FileInfo(log).Length;
            TestHost.Post("/JobStatus/SyncDM2JobStatusOfResultSets", "<SyncJobStatusRequest><resultSetIds>" + resultSetIds + "</resultSetIds></SyncJobStatusRequest>");
            // FileShare.ReadWrite is needed because the logger still holds the file open for
            // writing.
            using (System.IO.FileStream f = new System.IO.FileStream(log, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                // Reading starts at the old end of the file; this assumes that the sync has
                // written its lines by the time the response comes back.
                f.Seek(from, System.IO.SeekOrigin.Begin);
                return new System.IO.StreamReader(f).ReadToEnd();
            }
        }

        [Fact]
        public void BrowseClientsListsTheContentsOfTheSubclientsTheUserMayBrowse()
        {
            // Only the admin GUID is listed as an owner of subclient 6631, which decides who may
            // browse its content.
            WebDbStore.Insert("subclient", "id", 6631, "clientId", 5, "name", "g6-files", "guid", "G6-6631", "appTypeId", 33, "backupSetId", 21, "instanceId", 31, "content", "/srv/g6",
                "ownerGuids", "5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11");
            const string req = "<BrowseClientRequest><userId>{0}</userId><mode>{1}</mode><clientIds><int>5</int></clientIds><serviceType>1</serviceType></BrowseClientRequest>";
            // In EndUser mode the owner sees client 5 under its app type name, with the
            // subclient's content path and subclient id.
            string clients = TestHost.Post("/BrowseImpl/getBrowseClientsContents", string.Format(req, "5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11", "EndUser"));
            Assert.Contains("<appTypeName>File</appTypeName><clients><CVBrowseClient><clientHostName>127.0.0.1</clientHostName><clientId>5</clientId>", clients);
            Assert.Contains("<name>/srv/g6</name><subclientId>6631</subclientId></Contents></contentList><name>webserver</name>", clients);
            // A user who does not own the subclient gets no trace of its content path.
            Assert.DoesNotContain("/srv/g6", TestHost.Post("/BrowseImpl/getBrowseClientsContents", string.Format(req, "9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22", "EndUser")));
        }

        [Fact]
        public void EDiscoveryAuditIsReadBackPerOperationOfTheEntity()
        {
            // Two message entries per audit: message 71 with one parameter and message 72 with
            // two. The entity id and operation are filled in per call.
            const string audit = "<EntityAuditRequest><messages><AuditParamDetails><paramDatas><string>{0}</string></paramDatas><paramMsgId>71</paramMsgId></AuditParamDetails>"
                + "<AuditParamDetails><paramDatas><string>owner</string><string>admin</string></paramDatas><paramMsgId>72</paramMsgId></AuditParamDetails></messages>"
                + "<entityType>3</entityType><entityId>{1}</entityId><operation>{2}</operation></EntityAuditRequest>";
            TestHost.Post("/EDiscoveryAudit/Audit", string.Format(audit, "contracts", 7001, "Create"));
            TestHost.Post("/EDiscoveryAudit/Audit", string.Format(audit, "contracts", 7002, "Execute"));
            const string read = "<EntityAuditRequest><entityType>3</entityType><entityId>{0}</entityId><playbackLevel>1</playbackLevel></EntityAuditRequest>";
            string info = null;
            // The audit is not readable at once; reading is retried every 100 ms, up to 50 times
            // (about 5 seconds), while the answer is still error 1001. The sleep sits in the
            // loop's increment step.
            for (int i = 0; i < 50 && (info == null || info.Contains("<errorCode>1001</errorCode>")); i++, System.Threading.Thread.Sleep(100))
                info = TestHost.Post("/EDiscoveryAudit/GetAuditInfo", string.Format(read, 7001));
            Assert.Contains("<operation>[594]</operation>", info);
            // Each message reads back as its id in brackets followed by its parameters joined with
            // spaces, for example "[72] owner admin".
            Assert.Contains("<string>[71] contracts</string><string>[72] owner admin</string>", info);
            Assert.Contains("<userName>admin</userName>", info);
            // Entity 7002, audited with the Execute operation, still answers 1001 at this playback
            // level.
            Assert.Contains("<errorCode>1001</errorCode>", TestHost.Post("/EDiscoveryAudit/GetAuditInfo", string.Format(read, 7002)));
        }

        [Fact]
        public void AdminPreferencesAreUpdatedReadAndDeletedPerView()
        {
            // Every preference in the list uses the same view id; the name and value are filled in
            // per entry.
            const string pref = "<AdminPreferenceValue><modifiedBy>admin</modifiedBy><userPrefName>{0}</userPrefName><userPrefValue>{1}</userPrefValue><viewId>E1D2C3B4-A596-4877-8899-AABBCCDD0002</viewId></AdminPreferenceValue>";
            // One Update call saves two preferences together.
            string updated = TestHost.Post("/AdminPreference/performAdminPrefOperation", "<GetAdminPrefOperReq><adminPrefList>" + string.Format(pref, "rowsPerPage", "25")
                + string.Format(pref, "defaultSort", "date") + "</adminPrefList><isAdminPref>true</isAdminPref><operationType>Update</operationType></GetAdminPrefOperReq>");
            const string filter = "<GetAdminPrefFilterReq><viewIdList><string>E1D2C3B4-A596-4877-8899-AABBCCDD0002</string></viewIdList></GetAdminPrefFilterReq>";
            string read = TestHost.Post("/AdminPreference/getAdminPreference", filter);
            // The failure message puts both responses side by side; the check needs the
            // rowsPerPage name and the value "date" saved for defaultSort.
            Assert.True(read.Contains("<userPrefName>rowsPerPage</userPrefName>") && read.Contains("<userPrefValue>date</userPrefValue>"), updated + read);
            // The delete names only defaultSort, with no value, so rowsPerPage is left in place.
            TestHost.Post("/AdminPreference/performAdminPrefOperation", "<GetAdminPrefOperReq><adminPrefList>" + string.Format(pref, "defaultSort", "")
                + "</adminPrefList><operationType>Delete</operationType></GetAdminPrefOperReq>");
            Assert.DoesNotContain("defaultSort", TestHost.Post("/AdminPreference/getAdminPreference", filter));
            // An update with an empty preference name is refused with error code 1001.
            Assert.Contains("<errorCode>1001</errorCode>", TestHost.Post("/AdminPreference/performAdminPrefOperation",
                "<GetAdminPrefOperReq><adminPrefList>" + string.Format(pref, "", "1") + "</adminPrefList><operationType>Update</operationType></GetAdminPrefOperReq>"));
        }

        [Fact]
        public void WebAnalyticsSitesAreListedUntilDeleted()
        {
            // The doubled braces in the format string turn into the literal "{}" site data.
            const string site = "<WARegisterSiteData><userID>1</userID><siteName>{0}</siteName><siteGUID>{1}</siteGUID><siteData>{{}}</siteData><email>owner@example.com</email></WARegisterSiteData>";
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/WebAnalytics/addSite", string.Format(site, "shop", "WA-1")));
            TestHost.Post("/WebAnalytics/addSite", string.Format(site, "blog", "WA-2"));
            // Deleting matches WA-1; the listing below shows that blog WA-2 stays.
            TestHost.Post("/WebAnalytics/deleteSite", string.Format(site, "shop", "WA-1"));
            // Sites are listed by owner email, so both sites the test added fall under one owner.
            string sites = TestHost.Post("/WebAnalytics/getSites", "<SitesRequest><email>owner@example.com</email></SitesRequest>");
            Assert.Contains("<siteGUID>WA-2</siteGUID>", sites);
            Assert.DoesNotContain("WA-1", sites);
            // The site data is returned exactly as it was stored.
            Assert.Contains("<siteData>{}</siteData>", TestHost.Post("/WebAnalytics/getSiteData", "<SitesRequest><siteGUID>WA-2</siteGUID></SitesRequest>"));
            // An empty site name is refused with error code 12008.
            Assert.Contains("<errorCode>12008</errorCode>", TestHost.Post("/WebAnalytics/addSite", string.Format(site, "", "WA-3")));
            // The role configuration is posted without a check on its reply; the ping of cloud 2
            // that follows must still answer true.
            TestHost.Post("/WebAnalytics/configureAnalyticsRole", "<SitesRequest><clientID>6</clientID><roleType>5</roleType></SitesRequest>");
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/CloudAPI/PingCheck", "<DataSourcesEngineCollectionRequest><cloudId>2</cloudId></DataSourcesEngineCollectionRequest>"));
        }

        [Fact]
        public void CommandsAreAddedListedWithTheirOwnerAndDeleted()
        {
            // Add template with one action (id 3) and a retention of -1; the {1} slot carries the
            // target users, or nothing.
            const string add = "<CommandInsertRequest><command><actions><DM2CmdAction><actionId>3</actionId></DM2CmdAction></actions><basicInfo><name>{0}</name><retentionPeriod>-1</retentionPeriod></basicInfo>"
                + "{1}</command><operation>OPERATION_ADD</operation></CommandInsertRequest>";
            const string users = "<users><DM2CmdTarget><entityId>9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22</entityId></DM2CmdTarget></users>";
            // An empty error list is what a successful add looks like.
            Assert.Contains("<errList />", TestHost.Post("/Commands/UpdateOrAddCommand", string.Format(add, "cmd-sync", users)));
            TestHost.Post("/Commands/UpdateOrAddCommand", string.Format(add, "cmd-clean", users));
            string view = TestHost.Post("/Commands/ViewCommands", "<DM2CmdViewReq><pagesize>100</pagesize></DM2CmdViewReq>");
            Assert.Contains("<createdByName>admin</createdByName>", view);
            // The tempered pattern stops at the end of a DM2BasicCmdInfo block, so the cmdid
            // captured is the one in the same block as the name cmd-sync and not an earlier
            // command's.
            string id = System.Text.RegularExpressions.Regex.Match(view, "<cmdid>(\\d+)</cmdid>((?!</DM2BasicCmdInfo>).)*<name>cmd-sync<").Groups[1].Value;
            const string cmd = "<CommandRequest><commandId>{0}</commandId></CommandRequest>";
            // The stored target GUID is shown as the user's name, reviewer.
            Assert.Contains("<entityInfo>reviewer</entityInfo>", TestHost.Post("/Commands/GetCommand", string.Format(cmd, id)));
            // A run that ended holding the command lock left it abandoned: the next run takes it over and frees it.
            var holder = new System.Threading.Thread(() => new System.Threading.Mutex(false, "Command_Execution_Lock").WaitOne());
            holder.Start();
            holder.Join();
            TestHost.Post("/Commands/ExecuteCommand", string.Format(cmd, id));
            // If the run took over the abandoned lock and released it, a zero-timeout wait from
            // here succeeds at once; the release afterwards keeps the lock from staying held by
            // the test.
            using (var lockAfter = new System.Threading.Mutex(false, "Command_Execution_Lock"))
            {
                Assert.True(lockAfter.WaitOne(0));
                lockAfter.ReleaseMutex();
            }
            // The command targets the reviewer, so the reviewer's own GetCommands lists it.
            Assert.Contains("<commandId>" + id + "</commandId>",
                TestHost.Send("/Commands/GetCommands", "QSDK tok-reviewer-2", "<DM2CmdRequest />").Content.ReadAsStringAsync().Result);
            // The escaped callback text that a scheduled task row must hold: the Commands service
            // URL on the WebServicePort setting, the ExecuteCommand API and this command's id.
            string callback = "&lt;Url&gt;http://127.0.0.1:" + DM2WebLib.dmConf.GetSetting("WebServicePort", "")
                + "/Commands&lt;/Url&gt;&lt;ApiName&gt;ExecuteCommand&lt;/ApiName&gt;&lt;Id&gt;" + id + "&lt;";
            Assert.Contains(WebDbStore.Select("task"), t => t["xml"]?.Contains(callback) == true);
            // The default caller's listing shows no run entries.
            Assert.DoesNotContain("<runid>", TestHost.Post("/Commands/GetCommands", "<DM2CmdRequest />"));
            TestHost.Post("/Commands/DeleteCommands", "<DM2CmdDeleteReq><commandIds><int>" + id + "</int></commandIds></DM2CmdDeleteReq>");
            view = TestHost.Post("/Commands/ViewCommands", "<DM2CmdViewReq><pagesize>100</pagesize></DM2CmdViewReq>");
            // The deleted command is gone from the view, while the other command added here is
            // still listed.
            Assert.DoesNotContain("cmd-sync", view);
            Assert.Contains("<name>cmd-clean</name>", view);
            // Running a command id that was deleted answers with error code 11731.
            Assert.Contains("<errorCode>11731</errorCode>", TestHost.Post("/Commands/RunCommand", string.Format(cmd, id)));
            // A command added with no target users is refused with error code 1001.
            Assert.Contains("<errorCode>1001</errorCode>", TestHost.Post("/Commands/UpdateOrAddCommand", string.Format(add, "cmd-none", "")));
        }

        [Fact]
        public void EditOfACommandOffersTheStoredIndexOfAnEnumParameter()
        {
            const string view = "OutlookContentStoreCommands", guid = "F0000000-0000-0000-0000-00000000B861";
            // Group 86 is named DISPLAY, the same as the action name the command below uses.
            WebDbStore.Insert("advSearchGroup", "viewName", view, "GroupID", "86", "GroupName", "DISPLAY", "MaxCount", "1");
            // The combo's options are "index-text" pairs separated by commas; the command below
            // stores the index 1.
            WebDbStore.Insert("advSearchField", "viewName", view, "groupId", "86", "FieldGuid", guid, "FieldName", "displayOptions", "FieldLabel", "Show",
                "DataType", "string", "MonikerType", "0", "UIControlType", "combo", "DefaultValues", "0-Summary,1-Preview,2-Full");
            // The view's groups were cached before this group was added: read them again.
            DM2WebLib.DM2Cache.CacheImpl.Remove("OutlookCommands", DM2WebLib.DM2Cache.CacheImpl.CacheEntity.DM2CmdActions);
            TestHost.Post("/Commands/UpdateOrAddCommand", "<CommandInsertRequest><command><actions><DM2CmdAction><actionId>86</actionId>"
                + "<actionName>DISPLAY</actionName><paramValues><DM2CmdParameter><paramGuid>" + guid + "</paramGuid>"
                + "<valueMap><name>displayOptions</name><value>1</value></valueMap></DM2CmdParameter></paramValues></DM2CmdAction></actions>"
                + "<basicInfo><name>cmd-display</name><retentionPeriod>-1</retentionPeriod></basicInfo><users><DM2CmdTarget>"
                + "<entityId>9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22</entityId></DM2CmdTarget></users></command><operation>OPERATION_ADD</operation>"
                + "</CommandInsertRequest>");
            string listed = TestHost.Post("/Commands/ViewCommands", "<DM2CmdViewReq><pagesize>100</pagesize></DM2CmdViewReq>");
            // The same tempered pattern as in the command test ties the captured cmdid to the
            // block named cmd-display.
            string id = System.Text.RegularExpressions.Regex.Match(listed,
                "<cmdid>(\\d+)</cmdid>((?!</DM2BasicCmdInfo>).)*<name>cmd-display<").Groups[1].Value;
            const string cmd = "<CommandRequest><commandId>{0}</commandId></CommandRequest>";
            // The summary shows the option's text; the edit form starts on the stored index, one of its selectable values.
            Assert.Contains("<name>displayOptions</name><value>Preview</value>", TestHost.Post("/Commands/GetCommand", string.Format(cmd, id)));
            // In the edit form's field data, the initial default value holds name 1, the raw
            // index, and not the text, so the combo opens on a valid choice.
            Assert.Matches("<fieldName>displayOptions</fieldName>((?!</AdvanceSearchFieldData>).)*<initialDefaultValue>((?!</initialDefaultValue>).)*"
                + "<name>1</name>", TestHost.Post("/Commands/OnEditCommand", string.Format(cmd, id)));
        }

        [Fact]
        public void CreatedUsersGetTheirDomainNameAndJoinAGroup()
        {
            // With an email and a domain, the username is built as the domain name, a backslash
            // and the part of the email before the at sign.
            string created = TestHost.Post("/utils/CreateUser", "<NewUserRequest><emailId>erin@corp.example</emailId><domainName>CORP</domainName><domainId>4</domainId></NewUserRequest>");
            Assert.Contains("<username>CORP\\erin</username>", created);
            Assert.Contains("<result>0</result>", created);
            // The new user's id is kept for the group join at the end.
            string userId = System.Text.RegularExpressions.Regex.Match(created, "<userId>(\\d+)</userId>").Groups[1].Value;
            // Creating the same user again answers result 2.
            Assert.Contains("<result>2</result>", TestHost.Post("/utils/CreateUser", "<NewUserRequest><emailId>erin@corp.example</emailId><domainName>CORP</domainName><domainId>4</domainId></NewUserRequest>"));
            // A username whose domain part differs from domainName answers result 1.
            Assert.Contains("<result>1</result>", TestHost.Post("/utils/CreateUser", "<NewUserRequest><username>OTHER\\erin</username><domainName>CORP</domainName></NewUserRequest>"));
            // The SAML route needs only an email; the second call for the same email answers 2, as
            // the plain route does.
            Assert.Contains("<result>0</result>", TestHost.Post("/utils/createSAMLUser", "<NewUserRequest><emailId>sam@corp.example</emailId></NewUserRequest>"));
            Assert.Contains("<result>2</result>", TestHost.Post("/utils/createSAMLUser", "<NewUserRequest><emailId>sam@corp.example</emailId></NewUserRequest>"));
            Assert.Contains("<result>0</result>", TestHost.Post("/utils/AddUserIntoUserGroup", "<NewUserRequest><userId>" + userId + "</userId><userGroupId>2</userGroupId></NewUserRequest>"));
            // The membership is checked straight through dmSecurity and not only through the
            // route's result code.
            Assert.Contains(2, new dmSecurity().GetGroupIdsOfUser(int.Parse(userId)));
        }

        [Fact]
        public void SubmittedJobsAreReportedAlsoBesideUnknownIds()
        {
            // An immediate task for client 4, subclient 11; every submission of it starts a new
            // job.
            const string task = "<CreateTaskReq><taskInfo><task><taskType>IMMEDIATE</taskType></task><associations><GenericEntity><clientId>4</clientId><subclientId>11</subclientId></GenericEntity></associations></taskInfo></CreateTaskReq>";
            // The job id is the first entry of the jobIds list in the reply.
            string first = System.Text.RegularExpressions.Regex.Match(TestHost.Post("/utils/SubmitJob", task), "<jobIds><string>(\\d+)</string>").Groups[1].Value;
            string second = System.Text.RegularExpressions.Regex.Match(TestHost.Post("/utils/SubmitJob", task), "<jobIds><string>(\\d+)</string>").Groups[1].Value;
            Assert.NotEqual(first, second);
            // The job row records the subclient named in the task's association.
            Assert.Equal("11", WebDbStore.Value("job", "subclientId", "job_id", second));
            // Both ids are asked at once, and the second is reported as Running.
            string status = TestHost.Post("/JobStatus/GetStatusForJobs", "<JobIdsRequest><jobIds><int>" + first + "</int><int>" + second + "</int></jobIds></JobIdsRequest>");
            Assert.Contains("<jobId>" + second + "</jobId>", status);
            Assert.Contains("<status>Running</status>", status);
            // An unknown id among the requested ones does not stop the known job from being
            // reported.
            string withUnknown = TestHost.Post("/JobStatus/GetStatusForJobs", "<JobIdsRequest><jobIds><int>" + second + "</int><int>999999</int></jobIds></JobIdsRequest>");
            Assert.Contains("<jobId>" + second + "</jobId>", withUnknown);
            Assert.Contains("<status>Running</status>", withUnknown);
        }

        [Fact]
        public void ABulkAddLandsTheSearchItemsInTheReviewSetUnderAJobOfItsOwnThatEndsCompleted()
        {
            // A bulk add of a search's items to a review set (job id 0) gets a job of its user, adds them under it and ends the job.
            const string admin = "5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11";
            // Builds an indexed document of the given app, with a content id equal to the document
            // id, and ready to be found by the search below.
            JObject Doc(string id, string app) => new JObject { ["id"] = id, ["CONTENTID"] = id, ["APPID"] = app, ["CISTATE"] = "1", ["DATA_TYPE"] = "1",
                ["AFILEID"] = "71", ["AFILEOFFSET"] = "0", ["DATE_ADDED"] = "2020-01-01T00:00:00Z" };
            // b-1, b-2 and b-4 belong to app 6704 and b-3 to another app; the search below names
            // b-1 and b-2 only.
            Indexed(6704, "EDGE Drive", 16, 29, Doc("b-1", "6704"), Doc("b-2", "6704"), Doc("b-3", "6799"), Doc("b-4", "6704"));
            WebDbStore.Insert("cloudRole", "cloudId", 6704, "roleId", 7);
            // User 1 is tied to cloud 6704 through role entity 7 and the cloudRole row above, with
            // permission value 13, which lets user 1 search that cloud.
            WebDbStore.Insert("association", "userId", 1, "entityType", 7, "entityId", 6704, "permissions", "13");
            // Engine info is loaded again so that the cloud and rows added here are seen by the
            // review-set code.
            com.pelvevel.biz.common.AnalyticsEngineImpl.RefreshEngineInfo(com.pelvevel.biz.common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.REVIEWSET);
            ContainersJobsTests.ReviewSetCloud();
            string set = TestHost.Post("/ContainerManagement/performContainerOperation", "<ContainerOperationReq><container><containerName>g9-bulk"
                + "</containerName><containerOwnerType>USER_CONTAINER</containerOwnerType><containerType>REVIEWSET</containerType></container>"
                + "<entityType>REVIEWSET</entityType><fromSite>COMPLIANCE</fromSite><operationType>ADD</operationType><userGuid>" + admin
                + "</userGuid></ContainerOperationReq>");
            string id = System.Text.RegularExpressions.Regex.Match(set, "<containerId>(\\d+)</containerId>").Groups[1].Value;
            string guid = System.Text.RegularExpressions.Regex.Match(set, "<containerGuid>([^<]+)</containerGuid>").Groups[1].Value;
            // The search is nested as text inside searchRequest, so it is escaped; it filters
            // CONTENTID to b-1 and b-2 within app 6704 on cloud 6704.
            string search = System.Security.SecurityElement.Escape("<CVSearchReq><mode>COMPLIANCE</mode><userInformation><userName>admin</userName>"
                + "</userInformation><advSearchGrp><commonFilter><CVSearchGroup><filter><filters><FieldValue><field>CONTENTID</field><fieldValues><values>"
                + "<string>b-1</string><string>b-2</string></values></fieldValues></FieldValue></filters></filter><interGroupOP>AND</interGroupOP>"
                + "</CVSearchGroup></commonFilter><galaxyFilter><CVGalaxySecurityGroup><appIdList><int>6704</int></appIdList></CVGalaxySecurityGroup>"
                + "</galaxyFilter></advSearchGrp><searchProcessingInfo><pageSize>50</pageSize></searchProcessingInfo><listOfCIServer><CIServer>"
                + "<cloudID>6704</cloudID></CIServer></listOfCIServer></CVSearchReq>");
            // The ADDITEM operation sends no job id, so the route starts a job of its own for the
            // user.
            string added = TestHost.Post("/ContainerManagement/PerformContainerItemOperation", "<ContainersItemOperationRequest><req><container>"
                + "<containerGuid>" + guid + "</containerGuid><containerId>" + id + "</containerId><containerName>g9-bulk</containerName>"
                + "<containerType>REVIEWSET</containerType></container><operationType>ADDITEM</operationType><searchRequest>" + search + "</searchRequest>"
                + "<userInfo><userGuid>" + admin + "</userGuid></userInfo></req><addToIndex>true</addToIndex></ContainersItemOperationRequest>");
            // The job id is read out of the error log message, where it sits between the CV0X12
            // separators ahead of the review set's name.
            string job = System.Text.RegularExpressions.Regex.Match(added, "<errLogMessage>9901CV0X12(\\d+)CV0X12g9-bulk</errLogMessage>").Groups[1].Value;
            // The job belongs to user 1, the user the GUID maps to.
            Assert.Equal("1", WebDbStore.Value("job", "userId", "job_id", job));
            // The review set's core, named "rscore" plus the container id, holds exactly the two
            // documents the search matched; b-4 is in app 6704 too but was not named.
            Assert.Equal(new[] { "b-1", "b-2" }, Program.IndexServer.GetCore("rscore" + id, false).Snapshot().Select(d => (string)d["CONTENTID"])
                .OrderBy(c => c));
            // One result-set row is written per added item, 2 here.
            Assert.Equal(2, WebDbStore.Select("resultSetItem", "containerGuid", guid).Count);
            // The job the bulk add started already reports Completed when it is read back.
            string ended = TestHost.Post("/JobStatus/GetStatusForJobs", "<JobIdsRequest><jobIds><int>" + job + "</int></jobIds></JobIdsRequest>");
            Assert.Contains("<status>Completed</status>", ended);
            // A search that names no index server, of a user without a default one, is not submitted, and the answer says so.
            string none = System.Security.SecurityElement.Escape("<CVSearchReq><mode>COMPLIANCE</mode></CVSearchReq>");
            Assert.Contains("<errorCode>1003</errorCode>", TestHost.Post("/ContainerManagement/PerformContainerItemOperation",
                "<ContainersItemOperationRequest><req><container><containerGuid>" + guid + "</containerGuid><containerId>" + id + "</containerId>"
                + "<containerType>REVIEWSET</containerType></container><operationType>ADDITEM</operationType><searchRequest>" + none + "</searchRequest>"
                + "<userInfo><userGuid>" + admin + "</userGuid></userInfo></req></ContainersItemOperationRequest>"));
        }

        [Fact]
        public void ComplianceDiscoveryShowsTheUsersSharingAGroupOrAllForTheMasterGroup()
        {
            // Each call is made as the user named by this GUID and name.
            const string user = "<UserInfo><userGuid>{0}</userGuid><userName>{1}</userName></UserInfo>";
            const string route = "/UserAndUserGroupDiscovery/getDiscoveryComplianceUsersAndGroupsWrap";
            // The reviewer sees users who share a group with it, which here does not include
            // admin.
            string reviewer = TestHost.Post(route, string.Format(user, "9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22", "reviewer"));
            Assert.Contains("<userName>reviewer</userName>", reviewer);
            Assert.DoesNotContain("<userName>admin</userName>", reviewer);
            // Admin is in the master group, so it sees every user, the reviewer among them.
            string admin = TestHost.Post(route, string.Format(user, "5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11", "admin"));
            Assert.Contains("<userName>admin</userName>", admin);
            Assert.Contains("<userName>reviewer</userName>", admin);
            // An empty GUID is refused with a message saying so.
            Assert.Contains("Userguid is not provided", TestHost.Post(route, string.Format(user, "", "nobody")));
        }

        [Fact]
        public void ComplianceSearchAuditGoesToTheManagementServerAsTheSearchingUser()
        {
            // The audit carries only the searching user's GUID in userInformation.
            TestHost.Post("/XMLAudit/ComplianceSearchAuditXML", "<CVSearchReq><userInformation><userGuid>9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22</userGuid></userInformation></CVSearchReq>");
            // It is stored as an xmlRequest row of user 2, the user that GUID maps to, with the
            // GUID inside the stored XML.
            Assert.Contains(WebDbStore.Select("xmlRequest", "userId", 2), r => r["xml"].Contains("9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22"));
        }

        [Fact]
        public void InstallUpdatesActionsNeedTheirInstallerParameters()
        {
            // Validates one action name against the parameter values sent; the parameters go in
            // through the {1} slot.
            const string validate = "<DM2CmdValidateActionReq><actionName>{0}</actionName><paramValues>{1}</paramValues></DM2CmdValidateActionReq>";
            const string param = "<DM2CmdParameter><valueMap><name>{0}</name><value>{1}</value></valueMap></DM2CmdParameter>";
            // Install_Updates with no parameters fails with error code 11702.
            Assert.Contains("<errorCode>11702</errorCode>", TestHost.Post("/Commands/ValidateAction", string.Format(validate, "Install_Updates", "")));
            // With msiInstaller set to true, one 64-bit path alone is not enough; both paths are
            // demanded.
            Assert.Contains("Both 64bit and 32bit path needs to be specified", TestHost.Post("/Commands/ValidateAction", string.Format(validate, "Install_Updates",
                string.Format(param, "msiInstaller", "true") + string.Format(param, "msiInstallerPath", "/data/setup64.msi"))));
            // A 32-bit path without the msiInstaller parameter is reported as a missing
            // MsiInstaller.
            Assert.Contains("MsiInstaller parameter is missing", TestHost.Post("/Commands/ValidateAction", string.Format(validate, "Install_Updates", string.Format(param, "installer32BitPath", "/x"))));
            // Send_Logs needs no parameters, so no error element is returned.
            Assert.DoesNotContain("<error>", TestHost.Post("/Commands/ValidateAction", string.Format(validate, "Send_Logs", "")));
        }
    }
}
