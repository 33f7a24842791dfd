/*
 * Tests the host's search routes end to end. Each test writes rows through WebDbStore, posts JSON
 * documents straight to a core of the index server at the IndexServerPort setting, then posts XML
 * to TestHost routes and checks the XML, JSON or error text that comes back. Subclient inserts the
 * rows that tie a core to a subclient the admin user may browse. Seed writes and commits
 * documents, Doc builds a file document, and SearchReq builds a compliance request scoped to one
 * subclient. Tests share one database and index server and mostly use their own core names, but
 * both package tests seed the same downloadcenter core with the same package ids.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using DM2WebDB;
using DM2WebLib;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The search jobs (S1-S12 in shared/jobs.md), called through the host's routes.</summary>
    [Collection("host")]
    public class SearchJobsTests
    {
        /// <summary>
        /// Only Seed uses this client, to reach the index server directly rather than through the
        /// host's routes.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary>An edge-role index server cloud with one core and a subclient indexed in it that the admin may browse.</summary>
        private static int Subclient(string core, string role = "EDGE Drive", int appType = 29, string multiNode = "0")
        {
            // Holds the server's base URL without a core path; the core is named by the collection
            // row below.
            string url = "http://127.0.0.1:" + dmConf.GetSetting("IndexServerPort", "");
            // Both ids come from WebDbStore.NewId shifted by 100000. The one cloudId keys the
            // indexServer, cloud, collection and subclient rows, so a lookup from the subclient
            // reaches this server's url.
            int cloudId = WebDbStore.NewId("indexServer", "cloudId") + 100000;
            int coreId = WebDbStore.NewId("collection", "coreId") + 100000;
            // The role and multiNode arguments land here;
            // ExportOfAMultiNodeServerStreamsTheRawResults passes multiNode "1" to reach the
            // multi-node export path.
            WebDbStore.Insert("indexServer", "cloudId", cloudId, "clientId", 3, "clientName", "indexserver", "hostName", "127.0.0.1", "engineName", "indexserver", "url", url, "engineType", 1, "role", role, "multiNode", multiNode, "version", "11.36");
            WebDbStore.Insert("cloud", "cloudId", cloudId, "name", core, "pseudoClientId", 3, "status", "e_OperationStatus_Success");
            WebDbStore.Insert("collection", "coreId", coreId, "cloudId", cloudId, "clientId", 3, "coreName", core);
            // The returned row id is what tests write as APPID in documents and put in appIdList
            // or subClientId in requests.
            int subclientId = WebDbStore.Insert("subclient", "clientId", 4, "name", core, "appTypeId", appType, "cloudId", cloudId, "coreId", coreId, "indexingClientType", 1);
            // Links userId 1 to the subclient with entityType 7 and permissions "13", the same
            // shape later tests use for other users' associations.
            WebDbStore.Insert("association", "userId", 1, "entityType", 7, "entityId", subclientId, "permissions", "13");
            return subclientId;
        }

        /// <summary>
        /// Posts every document as one JSON array to the core's update route with commit=true, so
        /// the documents can be searched by the next request. It blocks on Result and asserts that
        /// the answer reports status 0. A document whose id is already in the core is posted again
        /// under that id, which Packages and the p5 update rely on.
        /// </summary>
        private static void Seed(string core, params string[] docs)
        {
            string url = "http://127.0.0.1:" + dmConf.GetSetting("IndexServerPort", "") + "/solr";
            string answer = client.PostAsync(url + "/" + core + "/update?commit=true", new StringContent("[" + string.Join(",", docs) + "]", Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("\"status\":0", answer);
        }

        /// <summary>
        /// Builds a file item: the name doubles as KEYWORD, the folder is /data, the client is 4
        /// and both DATA_TYPE and CISTATE are 1. For example, Doc("s1-a", "alpha.txt", sc, 3) ends
        /// with "SIZEINKB":3. Values are inserted without escaping, and tests later edit the text
        /// with exact-substring Replace calls, so the field order written here matters.
        /// </summary>
        private static string Doc(string id, string name, int appId, int sizeKb)
        {
            return "{\"CONTENTID\":\"" + id + "\",\"FILE_NAME\":\"" + name + "\",\"APPID\":" + appId + ",\"CLIENTID\":4,\"DATA_TYPE\":1,\"CISTATE\":1,\"KEYWORD\":\"" + name + "\",\"FOLDER\":\"/data\",\"SIZEINKB\":" + sizeKb + "}";
        }

        /// <summary>
        /// Builds a COMPLIANCE request for admin, paged at offset 0 with 10 rows, with one security
        /// group limited to the subclient. The extra text goes inside searchProcessingInfo, and
        /// tests splice further XML in by replacing the advSearchGrp, appIdList or
        /// searchProcessingInfo tags.
        /// </summary>
        private static string SearchReq(int subclientId, string extra = "")
        {
            return "<CVSearchReq><mode>COMPLIANCE</mode><userInformation><userName>admin</userName></userInformation>"
                + "<advSearchGrp><galaxyFilter><CVGalaxySecurityGroup><appIdList><int>" + subclientId + "</int></appIdList></CVGalaxySecurityGroup></galaxyFilter></advSearchGrp>"
                + "<searchProcessingInfo><resultOffset>0</resultOffset><pageSize>10</pageSize>" + extra + "</searchProcessingInfo></CVSearchReq>";
        }

        /// <summary>
        /// Covers plain search, sorting, export, a failing request, grouped filters and both browse
        /// styles, all in one test with shared cores.
        /// </summary>
        [Fact]
        public void SearchReturnsTheDocumentsOfTheSubclientsCore()
        {
            int sc = Subclient("s1core");
            // Four items go to the core: two good ones, one whose APPID belongs to another
            // subclient, and one with CISTATE 2. The search is expected to return only the two
            // good ones.
            Seed("s1core", Doc("s1-a", "alpha.txt", sc, 3), Doc("s1-b", "beta.txt", sc, 5), Doc("s1-x", "foreign.txt", sc + 1, 1), Doc("s1-f", "failed.txt", sc, 1).Replace("\"CISTATE\":1", "\"CISTATE\":2"));
            string resp = TestHost.Post("/SearchImpl/Search", SearchReq(sc));
            Assert.Contains("<totalHits>2</totalHits>", resp);
            Assert.DoesNotContain("foreign.txt", resp);
            Assert.DoesNotContain("failed.txt", resp);
            // SORT_STYLE "asc" sorts ascending: alpha.txt (3 KB) before beta.txt (5 KB).
            string sorted = TestHost.Post("/SearchImpl/Search", SearchReq(sc, "<queryParams><SearchParameters><param>SORTFIELD</param><value>SIZEINKB</value>"
                + "</SearchParameters><SearchParameters><param>SORT_STYLE</param><value>asc</value></SearchParameters></queryParams>"));
            // IndexOf compares the positions of the two documentIds; the response is passed as the
            // message so a failure shows it.
            Assert.True(sorted.IndexOf("<documentId>s1-a</documentId>") < sorted.IndexOf("<documentId>s1-b</documentId>"), sorted);
            // Replacing "CVSearchReq>" renames both the opening and the closing tag to searchReq,
            // which nests the same request inside a SearchExportRequest of type UiSearch.
            string ex = TestHost.Post("/SearchImpl/SearchEx", "<SearchExportRequest>" + SearchReq(sc).Replace("CVSearchReq>", "searchReq>") + "<type>UiSearch</type></SearchExportRequest>");
            Assert.Contains("s1-b", ex);
            Assert.DoesNotContain("foreign.txt", ex);
            // These checks read the first, unsorted response: ids appear as documentId elements
            // and field values as value elements.
            Assert.Contains("<documentId>s1-a</documentId>", resp);
            Assert.Contains("<value>beta.txt</value>", resp);
            // A request with no user or security group is expected to fail with the preparation
            // error message rather than return hits.
            Assert.Contains("<errLogMessage>Search preparation failed.</errLogMessage>",
                TestHost.Post("/SearchImpl/Search", "<CVSearchReq><mode>COMPLIANCE</mode></CVSearchReq>"));
            // An OR of an AND group and a term finds the items of both: (alpha.txt AND /data) OR beta.txt.
            Seed("s1core", Doc("s1-c", "alpha.txt", sc, 2).Replace("/data", "/other"), Doc("s1-d", "gamma.txt", sc, 2));
            // {0} is the field and {1} the single value; a FieldValue like this becomes one filter
            // inside a group.
            const string filter = "<FieldValue><field>{0}</field><fieldValues><values><string>{1}</string></values></fieldValues></FieldValue>";
            // interFilterOP joins the filters within one group; each group joins the next with OR.
            const string group = "<CVSearchGroup><filter><filters>{0}</filters><interFilterOP>{1}</interFilterOP></filter>"
                + "<interGroupOP>OR</interGroupOP></CVSearchGroup>";
            // The first group is FILE_NAME alpha.txt AND FOLDER /data, and the second is FILE_NAME
            // beta.txt. s1-c has the name alpha.txt but sits in /other, and s1-d is gamma.txt, so
            // only s1-a and s1-b match, giving 2 hits.
            string groups = "<fileFilter>"
                + string.Format(group, string.Format(filter, "FILE_NAME", "alpha.txt") + string.Format(filter, "FOLDER", "/data"), "AND")
                + string.Format(group, string.Format(filter, "FILE_NAME", "beta.txt"), "OR") + "</fileFilter>";
            // The fileFilter is inserted at the start of advSearchGrp, next to the galaxy filter
            // that SearchReq already provides.
            string found = TestHost.Post("/SearchImpl/Search", SearchReq(sc).Replace("<advSearchGrp>", "<advSearchGrp>" + groups));
            Assert.Contains("<totalHits>2</totalHits>", found);
            Assert.Contains("<documentId>s1-a</documentId>", found);
            Assert.Contains("<documentId>s1-b</documentId>", found);
            // A browse of "/a/" (trailing separator) lists what "/a" lists: folder x and file f.txt, not x's subfolder y.
            int ub = Subclient("s1browse");
            // Sets the subclient's path delimiter, which the browse request's "/a/" path is
            // written against.
            WebDbStore.Update("subclient", new object[] { "id", ub }, "delimiter", "/");
            // Folder entries (DATA_TYPE 4) carry their depth-prefixed ancestor paths in
            // FILE_FOLDER_PATH_DATATYPE. File entries (DATA_TYPE 1) carry an empty list and only
            // their containing folder.
            string Entry(string id, string folder, int type, string levels) => "{\"CONTENTID\":\"" + id + "\",\"APPID\":" + ub + ",\"DATA_TYPE\":" + type
                + ",\"CISTATE\":1,\"FILE_FOLDER\":\"" + folder + "\",\"FILE_FOLDER_PATH_DATATYPE\":[" + levels + "]}";
            // x is a folder directly under /a and f is a file in /a. y is a folder two levels down
            // and g is a file inside /a/x, so neither is expected from the browse of /a/.
            Seed("s1browse", Entry("x", "/a/x", 4, "\"0/a\",\"1/a/x\""), Entry("y", "/a/x/y", 4, "\"0/a\",\"1/a/x\",\"2/a/x/y\""),
                Entry("f", "/a", 1, ""), Entry("g", "/a/x", 1, ""));
            string browse = TestHost.Post("/SearchImpl/Search", SearchReq(ub).Replace("<advSearchGrp>",
                "<advSearchGrp><fileFilter>" + string.Format(group, string.Format(filter, "BROWSE_PATH", "/a/"), "OR") + "</fileFilter>"));
            // The ids are sorted and compared as a whole sequence, so an extra or duplicate row
            // fails the test just like a missing one.
            Assert.Equal(new[] { "f", "x" }, Regex.Matches(browse, "<documentId>(.*?)</documentId>").Select(m => m.Groups[1].Value).OrderBy(d => d));
            // An NFS browse of "/n/b" and "/n/c" lists the children of b and of c, though both paths start with the folder n.
            int nb = Subclient("s1nfs", "NFS Index");
            // The NFS Index role and indexingClientType 22 select the parent-link browse that
            // these items are written for.
            WebDbStore.Update("subclient", new object[] { "id", nb }, "delimiter", "/", "indexingClientType", 22);
            // Each node names its parent by PARENT_GUID and uses its id as its FILE_NAME.
            string Node(string id, string parent) => "{\"CONTENTID\":\"" + id + "\",\"APPID\":" + nb + ",\"PARENT_GUID\":\"" + parent
                + "\",\"FILE_NAME\":\"" + id + "\",\"CISTATE\":1}";
            // The tree is n (parent "5") with children b, c and nf; bf sits under b and cf sits
            // under c.
            Seed("s1nfs", Node("n", "5"), Node("b", "n"), Node("c", "n"), Node("nf", "n"), Node("bf", "b"), Node("cf", "c"));
            // Closing and reopening the string tag inside the value puts two strings, /n/b and
            // /n/c, into one values list. The expected answer is the children of b and c only, not
            // nf, although nf sits under n.
            browse = TestHost.Post("/SearchImpl/Search", SearchReq(nb).Replace("<advSearchGrp>", "<advSearchGrp><fileFilter>"
                + string.Format(group, string.Format(filter, "BROWSE_PATH", "/n/b</string><string>/n/c"), "OR") + "</fileFilter>"));
            Assert.Equal(new[] { "bf", "cf" }, Regex.Matches(browse, "<documentId>(.*?)</documentId>").Select(m => m.Groups[1].Value).OrderBy(d => d));
        }

        /// <summary>
        /// Checks which items a search returns for each applicationType, and that SHOW_FOLDERS adds
        /// folder items.
        /// </summary>
        [Fact]
        public void ArchiveSearchesFindTheirOwnKindOfItemAndShownFoldersComeWithTheItems()
        {
            // Only DATA_TYPE holds 1 or 2 in these items: the index-server stand-in reads a tagged filter ({!tag=cv}DATA_TYPE:(...))
            // as a match on any field.
            int sc = Subclient("s1kinds");
            // Rewrites Doc's adjacent DATA_TYPE and CISTATE fields with the given values; the file
            // name is the id plus ".dat".
            string Item(string id, int dataType, int ciState, int sizeKb) => Doc(id, id + ".dat", sc, sizeKb)
                .Replace("\"DATA_TYPE\":1,\"CISTATE\":1", "\"DATA_TYPE\":" + dataType + ",\"CISTATE\":" + ciState);
            // Three item kinds: DATA_TYPE 1, 2 and 4, with sizes 5, 6 and 7.
            Seed("s1kinds", Item("s1k-f", 1, 3333, 5), Item("s1k-e", 2, 3333, 6), Item("s1k-d", 4, 17, 7));
            // Puts the type element right after appIdList inside the security group, then returns
            // the sorted documentIds joined with commas, or an empty string when nothing is found.
            string Found(string type, string extra = "") => string.Join(",", Regex.Matches(TestHost.Post("/SearchImpl/Search",
                SearchReq(sc, extra).Replace("</appIdList>", "</appIdList>" + type)), "<documentId>(.*?)</documentId>").Select(m => m.Groups[1].Value)
                .OrderBy(d => d));
            // With no applicationType, the items of types 1 and 2 are expected and the type 4 item
            // is not.
            Assert.Equal("s1k-e,s1k-f", Found(""));
            // SEARCH_EML is expected to keep only the DATA_TYPE 2 item.
            Assert.Equal("s1k-e", Found("<applicationType>SEARCH_EML</applicationType>"));
            // SEARCH_FSAR is expected to keep only the DATA_TYPE 1 item.
            Assert.Equal("s1k-f", Found("<applicationType>SEARCH_FSAR</applicationType>"));
            string showFolders = "<queryParams><SearchParameters><param>SHOW_FOLDERS</param><value>true</value></SearchParameters></queryParams>";
            // SHOW_FOLDERS true is expected to add the DATA_TYPE 4 item to the two that a plain
            // search finds.
            Assert.Equal("s1k-d,s1k-e,s1k-f", Found("", showFolders));
        }

        /// <summary>
        /// Checks that a search with two security groups returns items from both subclients when it
        /// is sent to one named core.
        /// </summary>
        [Fact]
        public void ASearchOverTwoSecurityGroupsFindsTheItemsOfBoth()
        {
            // Both subclients get their own rows, but both items are seeded into the s1groups
            // core, the second one with the other subclient's APPID.
            int sc = Subclient("s1groups"), other = Subclient("s1groups2");
            Seed("s1groups", Doc("s1g-a", "a.txt", sc, 1), Doc("s1g-b", "b.txt", other, 1));
            // The second group names the other subclient and carries a ccn of 2.
            string otherGroup = "<CVGalaxySecurityGroup><appIdList><int>" + other + "</int></appIdList><ccn>2</ccn></CVGalaxySecurityGroup>";
            // listOfCIServer points the search at the s1groups core by URL and collection, so the
            // item tagged with the other subclient is searched in that core too.
            string found = TestHost.Post("/SearchImpl/Search", SearchReq(sc).Replace("</galaxyFilter>", otherGroup + "</galaxyFilter>")
                .Replace("<searchProcessingInfo>", "<listOfCIServer><CIServer><cIServerURL>http://127.0.0.1:" + dmConf.GetSetting("IndexServerPort", "")
                + "/solr/s1groups</cIServerURL><collections><string>s1groups</string></collections><version>11.36</version></CIServer></listOfCIServer>"
                + "<searchProcessingInfo>"));
            Assert.Contains("<totalHits>2</totalHits>", found);
            Assert.Contains("<documentId>s1g-a</documentId>", found);
            Assert.Contains("<documentId>s1g-b</documentId>", found);
        }

        /// <summary>
        /// Checks suggestions, statistics and the client browse list against one core.
        /// </summary>
        [Fact]
        public void SuggestionsAndStatisticsComeFromTheSubclientsCore()
        {
            int sc = Subclient("s5core");
            Seed("s5core", Doc("s5-a", "alpha.txt", sc, 3), Doc("s5-b", "alps.doc", sc, 4), Doc("s5-c", "beta.txt", sc, 5));
            // Strips the CVSearchReq wrapper so that its children sit directly inside the
            // suggestion request's request element.
            string req = SearchReq(sc).Replace("<CVSearchReq>", "").Replace("</CVSearchReq>", "");
            // The prefix "al" matches alpha.txt and alps.doc but not beta.txt, and the two are
            // expected in this exact order.
            Assert.Equal("<ArrayOfString><string>alpha.txt</string><string>alps.doc</string></ArrayOfString>",
                TestHost.Post("/SearchImpl/SearchSuggestions", "<SearchSuggestionsRequest><fieldName>FILE_NAME</fieldName><prefix>al</prefix><request>" + req + "</request></SearchSuggestionsRequest>"));
            // With no match the answer is the self-closing empty array, not an error.
            Assert.Equal("<ArrayOfString />",
                TestHost.Post("/SearchImpl/SearchSuggestions", "<SearchSuggestionsRequest><fieldName>FILE_NAME</fieldName><prefix>zz</prefix><request>" + req + "</request></SearchSuggestionsRequest>"));
            // GetStatistics counts the three seeded items.
            Assert.Contains("<totalHits>3</totalHits>", TestHost.Post("/SearchImpl/GetStatistics", SearchReq(sc)));
            // Adds a second user with its own association to the same subclient, for the browse
            // check below.
            WebDbStore.Insert("user", "userId", 51, "userName", "s5browser", "userGuid", "0D5B7C1E-5A5B-4C5D-8E5F-000000000051");
            WebDbStore.Insert("association", "userId", 51, "entityType", 7, "entityId", sc, "permissions", "13");
            // This item has CLIENTID 6, so the subclient's items now span clients 4 and 6.
            Seed("s5core", "{\"CONTENTID\":\"s5-d\",\"FILE_NAME\":\"d.txt\",\"APPID\":" + sc + ",\"CLIENTID\":6,\"DATA_TYPE\":1,\"CISTATE\":1,\"KEYWORD\":\"d\"}");
            // The browse lists the client ids found on the items this user may see, ascending,
            // each once.
            Assert.Equal("<ArrayOfString><string>4</string><string>6</string></ArrayOfString>",
                TestHost.Post("/SearchImpl/BrowseClients", "<SearchBrowseRequest><type>filebrowser</type><userName>s5browser</userName><siteMode>3</siteMode></SearchBrowseRequest>"));
            // Without a userName the browse returns an empty list.
            Assert.Equal("<ArrayOfString />", TestHost.Post("/SearchImpl/BrowseClients", "<SearchBrowseRequest><type>filebrowser</type><siteMode>3</siteMode></SearchBrowseRequest>"));
        }

        /// <summary>
        /// Checks the content-indexing state lists and the job and result lookups for a file-system
        /// index cloud.
        /// </summary>
        [Fact]
        public void ContentIndexingStatesAreTheGlobalParametersOfTheResultType()
        {
            // Upsert keys on the name, so re-running leaves one CI_STATE_SKIPPED row whose value
            // is "4,8".
            WebDbStore.Upsert("globalParam", new object[] { "name", "CI_STATE_SKIPPED" }, "name", "CI_STATE_SKIPPED", "value", "4,8");
            string skip = TestHost.Post("/SearchImpl/GetCIState", "<SearchSecurityRequest><resultType>CI_RESULT_SKIP</resultType><siteMode>3</siteMode></SearchSecurityRequest>");
            // The comma-separated value comes back as one string per state.
            Assert.Equal("<ArrayOfString><string>4</string><string>8</string></ArrayOfString>", skip);
            Assert.Contains("<string>8</string>", TestHost.Post("/SearchImpl/GetCIState", "<SearchSecurityRequest><resultType>CI_RESULT_ALL</resultType><siteMode>3</siteMode></SearchSecurityRequest>"));
            // EMAILITEM is not a CI result type, so the answer is empty.
            Assert.Equal("<ArrayOfString />", TestHost.Post("/SearchImpl/GetCIState", "<SearchSecurityRequest><resultType>EMAILITEM</resultType><siteMode>3</siteMode></SearchSecurityRequest>"));
            // Cloud 99999 has no rows here, so the request is expected to fail with error code
            // 3001.
            Assert.Contains("<errorCode>3001</errorCode>", TestHost.Post("/SearchImpl/GetCIResults",
                "<GetCIResultReq><cloudId>99999</cloudId><eCIResultType>CI_RESULT_SKIP</eCIResultType><jobIdList><ccnJob><jobId>70</jobId></ccnJob></jobIdList><pagesize>10</pagesize></GetCIResultReq>"));
            // Unlike Subclient, this row stores the URL with the core path already appended.
            string url = "http://127.0.0.1:" + dmConf.GetSetting("IndexServerPort", "") + "/solr/s7ci";
            WebDbStore.Insert("indexServer", "cloudId", 7007, "clientId", 3, "clientName", "indexserver", "hostName", "127.0.0.1", "engineName", "s7ci", "url", url, "engineType", 1, "role", "FileSystem Index", "version", "11.36", "status", "e_OperationStatus_Success");
            WebDbStore.Insert("cloud", "cloudId", 7007, "name", "s7ci", "pseudoClientId", 3, "status", "e_OperationStatus_Success");
            // The roleMaster and cloudRole rows attach the FileSystem Index role to cloud 7007.
            WebDbStore.Insert("roleMaster", "roleId", 7007, "roleName", "FileSystem Index", "roleVersion", "FileSystem Index 1.0", "hidden", "0");
            WebDbStore.Insert("cloudRole", "cloudId", 7007, "roleId", 7007);
            // Called after the cloud's rows are inserted and before the first request that names
            // cloud 7007.
            com.pelvevel.biz.common.AnalyticsEngineImpl.RefreshEngineInfo(com.pelvevel.biz.common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.REVIEWSET);
            string noRoles = TestHost.Post("/SearchImpl/GetCIResults",
                "<GetCIResultReq><cloudId>7007</cloudId><eCIResultType>CI_RESULT_SKIP</eCIResultType><jobIdList><ccnJob><jobId>880</jobId></ccnJob></jobIdList><pagesize>10</pagesize></GetCIResultReq>");
            // For this cloud and mode the result lookup is expected to report that no role
            // applies, with error code 1.
            Assert.Contains("No roles applicable for current mode / cloud to search", noRoles);
            Assert.Contains("<errorCode>1</errorCode>", noRoles);
            // Job 880 has two items named CV_COMMCELL_2. Job 882 has one item with that name and
            // one named CV_COMMCELL_3.
            Seed("s7ci", "{\"CONTENTID\":\"fm-1\",\"JOBID\":880,\"FILE_NAME\":\"CV_COMMCELL_2\"}", "{\"CONTENTID\":\"fm-2\",\"JOBID\":880,\"FILE_NAME\":\"CV_COMMCELL_2\"}",
                "{\"CONTENTID\":\"fm-3\",\"JOBID\":882,\"FILE_NAME\":\"CV_COMMCELL_2\"}", "{\"CONTENTID\":\"fm-4\",\"JOBID\":882,\"FILE_NAME\":\"CV_COMMCELL_3\"}");
            // The json maps each job to 2 for commcell 2. Job 880 has two matching items and 882
            // has one, so only 880 is expected back.
            Assert.Equal("<ArrayOfLong><long>880</long></ArrayOfLong>", TestHost.Post("/SearchImpl/GetEligbleJobIds",
                "<SearchSecurityRequest><cloudId>7007</cloudId><commcellId>2</commcellId><json>{\"880\":2,\"882\":2}</json></SearchSecurityRequest>"));
        }

        /// <summary>
        /// Checks how the index server and engine id are chosen from a subclient id.
        /// </summary>
        [Fact]
        public void IndexServerSelectionFollowsTheSubclientsCloudAndCore()
        {
            int sc = Subclient("s8core");
            string servers = TestHost.Post("/SearchImpl/GetCIServer", "<SearchSecurityRequest><subClientId>" + sc + "</subClientId></SearchSecurityRequest>");
            // The returned server URL ends with the core name from the collection row, appended to
            // the base URL in the indexServer row.
            Assert.Contains("/solr/s8core</cIServerURL>", servers);
            Assert.Contains("<engineID>" + sc + "</engineID>", servers);
            // A subclient id this test never creates still gets its own id back as engineID.
            Assert.Contains("<engineID>11</engineID>", TestHost.Post("/SearchImpl/GetCIServer", "<SearchSecurityRequest><subClientId>11</subClientId></SearchSecurityRequest>"));
            Assert.Contains("<int>" + sc + "</int>", TestHost.Post("/SearchImpl/GetSubClientListForUser", "<SearchSecurityRequest><siteMode>3</siteMode><userName>admin</userName></SearchSecurityRequest>"));
            // Send is used instead of Post so that the error body can be read from the
            // HttpResponseMessage.
            Assert.Contains("Could not find CI server association", TestHost.Send("/SearchImpl/GetCIServer", TestHost.Admin,
                "<SearchSecurityRequest><subClientId>999999</subClientId></SearchSecurityRequest>").Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Checks which index-server roles a search may use in each site mode.
        /// </summary>
        [Fact]
        public void ComplianceSearchTakesTheConfiguredIndexServerRoles()
        {
            // The configured list has an empty entry and a leading space before Exchange Index.
            WebDbStore.Upsert("setting", new object[] { "name", "ComplianceSearchIndexServerRoles" }, "name", "ComplianceSearchIndexServerRoles", "value", "File System Index,, Exchange Index");
            // In site mode 3 the empty entry is dropped, the space is trimmed, and OneDrive Index
            // and SharePoint Index follow the two configured roles.
            Assert.Equal("<ArrayOfString><string>File System Index</string><string>Exchange Index</string><string>OneDrive Index</string><string>SharePoint Index</string></ArrayOfString>",
                TestHost.Post("/IndexServerImpl/GetRolesApplicableForSearch", "<SearchSecurityRequest><siteMode>3</siteMode></SearchSecurityRequest>"));
            // Site mode 1 returns only Exchange Index.
            Assert.Equal("<ArrayOfString><string>Exchange Index</string></ArrayOfString>",
                TestHost.Post("/IndexServerImpl/GetRolesApplicableForSearch", "<SearchSecurityRequest><siteMode>1</siteMode></SearchSecurityRequest>"));
        }

        /// <summary>The download center's packages in the core of the shipped download-center server; package 3 is withdrawn, package 4 above the store's price range.</summary>
        private static void Packages()
        {
            // Fields shared by every package: the visibility GUID, a validity window, and a
            // release range from 11.2 to 11.4.
            const string visible = "\"VISIBLE_TO\":\"1C0D4B2A-5E6F-4A7B-9C8D-0E1F2A3B4C01\",\"VALID_FROM\":\"2020-01-01T00:00:00Z\",\"VALID_TO\":\"2099-01-01T00:00:00Z\",\"MIN_RELEASE_AND_SP\":11.2,\"MAX_RELEASE_AND_SP\":11.4,";
            // p1 agent (weight 1) and p2 reports (weight 2) are active. p3 has PKG_STATUS 0, and
            // p4 premium has weight 5. Both tests that call Packages re-post the same ids, so
            // repeated runs replace the documents instead of adding to them.
            Seed("downloadcenter", "{" + visible + "\"id\":\"p1\",\"PKG_ID\":1,\"PKG_STATUS\":1,\"packageid\":1,\"packagename\":\"agent\",\"category\":\"Tools\",\"CATEGORY\":\"Tools\",\"CATEGORY_NAME\":\"Tools\",\"categoryid\":3,\"REPORT_GUID\":\"g-1\",\"reportguid\":\"g-1\",\"ITEM_PRICE_WEIGHTAGE\":1}",
                "{" + visible + "\"id\":\"p2\",\"PKG_ID\":2,\"PKG_STATUS\":1,\"packageid\":2,\"packagename\":\"reports\",\"CATEGORY\":\"Reports\",\"CATEGORY_NAME\":\"Reports\",\"categoryid\":4,\"REPORT_GUID\":\"g-2\",\"reportguid\":\"g-2\",\"ITEM_PRICE_WEIGHTAGE\":2}",
                "{" + visible + "\"id\":\"p3\",\"PKG_ID\":3,\"PKG_STATUS\":0,\"packageid\":3,\"packagename\":\"retired\",\"ITEM_PRICE_WEIGHTAGE\":1}",
                "{" + visible + "\"id\":\"p4\",\"PKG_ID\":4,\"PKG_STATUS\":1,\"packageid\":4,\"packagename\":\"premium\",\"ITEM_PRICE_WEIGHTAGE\":5}");
        }

        /// <summary>
        /// An ENDUSER request with the keyword "*", so that the result depends only on the route's
        /// own package rules.
        /// </summary>
        private const string PackageSearch = "<CVSearchReq><mode>ENDUSER</mode><userInformation><userName>admin</userName></userInformation>"
            + "<advSearchGrp><cvSearchKeyword><keyword>*</keyword></cvSearchKeyword></advSearchGrp><searchProcessingInfo><resultOffset>0</resultOffset><pageSize>10</pageSize></searchProcessingInfo></CVSearchReq>";

        [Fact]
        public void DownloadCenterFindsTheActivePackages()
        {
            // p1, p2 and p4 are active, so 3 hits are expected; the withdrawn p3 is not among
            // them.
            Packages();
            string found = TestHost.Post("/SearchImplDownloadCenter/Search", PackageSearch);
            Assert.Contains("<totalHits>3</totalHits>", found);
            Assert.Contains("<name>agent</name>", found);
            Assert.Contains("<name>reports</name>", found);
            Assert.DoesNotContain("retired", found);
            Assert.Contains("<packageId>2</packageId><name>reports</name>", TestHost.Post("/SearchImplDownloadCenter/GetPackageByID", "<SearchItemsRequest><appId>2</appId></SearchItemsRequest>"));
            // A withdrawn package id gives an empty body.
            Assert.Equal("", TestHost.Post("/SearchImplDownloadCenter/GetPackageByID", "<SearchItemsRequest><appId>3</appId></SearchItemsRequest>"));
            // With advSearchGrp removed, the request is expected to fail with error code 3008.
            Assert.Contains("<errorCode>3001</errorCode>", TestHost.Post("/SearchImplDownloadCenter/Search", PackageSearch.Replace("<advSearchGrp><cvSearchKeyword><keyword>*</keyword></cvSearchKeyword></advSearchGrp>", "")));
        }

        [Fact]
        public void SoftwareStoreListsThePackagesOfItsPriceRange()
        {
            Packages();
            // Only p1 and p2 fall within the store's range; p4, with weight 5, is left out.
            string found = TestHost.Post("/SearchImplSoftwareStore/SearchCategory", PackageSearch);
            Assert.Contains("<totalHits>2</totalHits>", found);
            Assert.Contains("<name>agent</name>", found);
            Assert.DoesNotContain("premium", found);
            // An empty request is rejected with error code 3008.
            Assert.Contains("<errorCode>3008</errorCode>", TestHost.Post("/SearchImplSoftwareStore/SearchCategory", "<CVSearchReq />"));
            // The multi-level search is expected to list agent and reports exactly once each.
            string perCategory = TestHost.Post("/SearchImplSoftwareStore/SoftwareStoreMultiLevelSearch", PackageSearch);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(perCategory, "<name>agent</name>"));
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(perCategory, "<name>reports</name>"));
            // Sets the store's internal system user before the revisions call below.
            WebDbStore.Upsert("globalParam", new object[] { "name", "SWStoreInternalSystemUser" }, "name", "SWStoreInternalSystemUser", "value", "admin");
            // A second revision of g-1, ranked first, takes a row of the page of two; g-2 must still come back.
            Seed("downloadcenter", "{\"VISIBLE_TO\":\"1C0D4B2A-5E6F-4A7B-9C8D-0E1F2A3B4C01\",\"VALID_FROM\":\"2020-01-01T00:00:00Z\","
                + "\"VALID_TO\":\"2099-01-01T00:00:00Z\",\"MIN_RELEASE_AND_SP\":11.3,\"MAX_RELEASE_AND_SP\":11.4,\"id\":\"p5\",\"PKG_ID\":5,\"PKG_STATUS\":1,"
                + "\"packageid\":5,\"packagename\":\"agent\",\"REPORT_GUID\":\"g-1\",\"reportguid\":\"g-1\",\"ITEM_PRICE_WEIGHTAGE\":1,\"ITEM_RANK\":1}");
            // Asks for the revisions of g-1 and g-2 for release 11, service pack 36.
            string revisions = TestHost.Post("/SearchImplSoftwareStore/GetStoreRevisions",
                "<StoreItemReq><version><releaseID>11</releaseID><servicePack>36</servicePack></version><items><StoreItem><id>g-1</id></StoreItem><StoreItem><id>g-2</id></StoreItem></items></StoreItemReq>");
            // Runs after the response is read and re-posts p5 with PKG_STATUS 0. The
            // downloadcenter core is shared, so without this an active p5 would add a fourth hit
            // to DownloadCenterFindsTheActivePackages if that test ran later.
            Seed("downloadcenter", "{\"id\":\"p5\",\"PKG_STATUS\":0}");
            Assert.Contains("<id>g-1</id>", revisions);
            Assert.Contains("<id>g-2</id>", revisions);
        }

        /// <summary>
        /// Checks that the notification search goes only to the servers named in the request.
        /// </summary>
        [Fact]
        public void NotificationSearchRunsOnTheServersTheRequestNames()
        {
            // The items go to the s12notif core, while the subclient's own core is s12notifsc.
            string url = "http://127.0.0.1:" + dmConf.GetSetting("IndexServerPort", "") + "/solr/s12notif";
            int sc = Subclient("s12notifsc");
            // Items of DATA_TYPE 1, 2 and 9; only the first two are expected to match.
            Seed("s12notif", "{\"CONTENTID\":\"n1\",\"APPID\":" + sc + ",\"DATA_TYPE\":1,\"CISTATE\":1,\"conv\":\"disk full\"}", "{\"CONTENTID\":\"n2\",\"APPID\":" + sc + ",\"DATA_TYPE\":2,\"CISTATE\":1,\"conv\":\"job done\"}", "{\"CONTENTID\":\"n3\",\"APPID\":" + sc + ",\"DATA_TYPE\":9,\"CISTATE\":1,\"conv\":\"other\"}");
            string req = SearchReq(sc);
            // listOfCIServer names the s12notif core, with cloudID 1, as the server to search.
            string found = TestHost.Post("/SearchImplNotification/SearchExObj", req.Replace("<searchProcessingInfo>",
                "<listOfCIServer><CIServer><cIServerURL>" + url + "</cIServerURL><cloudID>1</cloudID><version>11.36</version></CIServer></listOfCIServer><searchProcessingInfo>"));
            Assert.Contains("<totalHits>2</totalHits>", found);
            Assert.Contains("<value>disk full</value>", found);
            Assert.DoesNotContain("other", found);
            // Without listOfCIServer the route answers with an empty body.
            Assert.Equal("", TestHost.Post("/SearchImplNotification/SearchExObj", req));
        }

        /// <summary>
        /// Checks a search routed to the Math Analytics server of a client.
        /// </summary>
        [Fact]
        public void MathAnalyticsSearchesTheAnalyticsServerOfTheRequestedClients()
        {
            string url = "http://127.0.0.1:" + dmConf.GetSetting("IndexServerPort", "") + "/solr/s12math";
            Subclient("s12mathsc");
            // Adds a Math Analytics server for client 4 whose URL points at the s12math core.
            WebDbStore.Insert("indexServer", "cloudId", WebDbStore.NewId("indexServer", "cloudId") + 100, "clientId", 4, "clientName", "fileserver1", "hostName", "127.0.0.1", "port", dmConf.GetSetting("IndexServerPort", ""), "url", url, "role", "Math Analytics", "version", "11.36");
            // These items carry APPID 0, so they can only be matched through the client filter.
            Seed("s12math", Doc("m1", "one.txt", 0, 1), Doc("m2", "two.txt", 0, 2));
            // The security group names client 4 instead of an appIdList; {0} takes the
            // queryParams.
            string req = "<CVSearchReq><mode>COMPLIANCE</mode><userInformation><userName>admin</userName></userInformation>"
                + "<advSearchGrp><galaxyFilter><CVGalaxySecurityGroup><clients><CVGalaxySecurityClient><clientId>4</clientId></CVGalaxySecurityClient></clients></CVGalaxySecurityGroup></galaxyFilter></advSearchGrp>"
                + "<searchProcessingInfo><resultOffset>0</resultOffset><pageSize>10</pageSize>{0}</searchProcessingInfo></CVSearchReq>";
            // With SEARCH_REQUEST_TYPE GALAXY, both items in the analytics core are expected.
            string found = TestHost.Post("/SearchImplMathAnalytics/Search", string.Format(req, "<queryParams><SearchParameters><param>SEARCH_REQUEST_TYPE</param><value>GALAXY</value></SearchParameters></queryParams>"));
            Assert.True(found.Contains("<totalHits>2</totalHits>"), found);
            Assert.Contains("<value>two.txt</value>", found);
            // Without that parameter the search is expected to fail preparation.
            Assert.Contains("Search preparation failed.", TestHost.Post("/SearchImplMathAnalytics/Search", string.Format(req, "")));
        }

        /// <summary>
        /// {0} takes the subclientIds and {1} the appId. The filter asks for CONTENTID s6a OR s6c,
        /// and turboGuids names tg-2, which the mailbox metadata test matches.
        /// </summary>
        private const string ItemsReq = "<SearchItemsRequest><subclientIds>{0}</subclientIds><userGuid>5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11</userGuid>"
            + "<group><filter><filters><FieldValue><field>CONTENTID</field><fieldValues><values><string>s6a</string><string>s6c</string></values></fieldValues><intraFieldOp>OR</intraFieldOp></FieldValue></filters></filter></group>"
            + "<fields><string>FILE_NAME</string><string>CONTENTID</string></fields><start>0</start><count>10</count><appId>{1}</appId><turboGuids><string>tg-2</string></turboGuids></SearchItemsRequest>";

        /// <summary>
        /// Checks that item lookups return only the named items of the given subclients.
        /// </summary>
        [Fact]
        public void ItemLookupsReadTheNamedItemsOfTheSubclients()
        {
            int sc = Subclient("s6core");
            Seed("s6core", Doc("s6a", "a.txt", sc, 1), Doc("s6b", "b.txt", sc, 2), Doc("s6c", "c.txt", sc, 3));
            // The same subclient is listed twice; the expected count stays 2, so the duplicate id
            // does not double the hits.
            string ids = "<int>" + sc + "</int><int>" + sc + "</int>";
            // Both routes get the same request and are held to the same answer: s6a and s6c, but
            // not s6b.
            foreach (string route in new[] { "/SearchImpl/SearchSubclients", "/SearchImpl/SearchMailByServerType" })
            {
                string found = TestHost.Post(route, string.Format(ItemsReq, ids, sc));
                Assert.Contains("<totalHits>2</totalHits>", found);
                Assert.Contains("<value>c.txt</value>", found);
                Assert.DoesNotContain("b.txt", found);
            }
            // With no subclientIds the route is expected to fail with "Invalid subclient id".
            Assert.Contains("Invalid subclient id", TestHost.Send("/SearchImpl/SearchSubclients", TestHost.Admin, string.Format(ItemsReq, "", sc)).Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Checks that the mail search moves on to the next server when the cloud server finds
        /// nothing.
        /// </summary>
        [Fact]
        public void MailSearchFallsBackWithTheRequestedIdsWhenTheCloudSearchFails()
        {
            int sc = Subclient("s6rest");
            // s6rest holds the two items the filter names.
            Seed("s6rest", Doc("s6a", "a.txt", sc, 1), Doc("s6c", "c.txt", sc, 3));
            // The cloud server's core holds no documents, so the cloud search fails and the other server is searched.
            int cloud = Subclient("s6azure");
            // The cloud subclient's server row is marked Typer_Azure. It is listed first in the
            // request, ahead of the subclient that holds the items.
            WebDbStore.Update("indexServer", new object[] { "cloudId", WebDbStore.IntValue("subclient", "cloudId", "id", cloud) }, "serverType", "Typer_Azure");
            string found = TestHost.Post("/SearchImpl/SearchMailByServerType", string.Format(ItemsReq, "<int>" + cloud + "</int><int>" + sc + "</int>", sc));
            Assert.Contains("<totalHits>2</totalHits>", found);
        }

        /// <summary>
        /// Checks that the newest backup metadata of a mailbox is read from its Exchange index.
        /// </summary>
        [Fact]
        public void LatestBackupMetadataOfAMailboxComesFromItsExchangeIndex()
        {
            // Exchange Index role with appType 137.
            int sc = Subclient("s6mail", "Exchange Index", 137);
            // The request's turboGuids names tg-2, so only new.msg should come back.
            Seed("s6mail", "{\"CONTENTID\":\"m-1\",\"CV_TURBO_GUID\":\"tg-1\",\"FILE_NAME\":\"old.msg\"}", "{\"CONTENTID\":\"m-2\",\"CV_TURBO_GUID\":\"tg-2\",\"FILE_NAME\":\"new.msg\"}");
            string found = TestHost.Post("/SearchImpl/FetchLatestBackupMetadata", string.Format(ItemsReq, "", sc));
            Assert.Contains("<value>new.msg</value>", found);
            Assert.DoesNotContain("old.msg", found);
            // appId 0 is rejected with error code 3008.
            Assert.Contains("<errorCode>3008</errorCode>", TestHost.Post("/SearchImpl/FetchLatestBackupMetadata", string.Format(ItemsReq, "", 0)));
        }

        /// <summary>
        /// Checks the export routes on a multi-node server and their error answers.
        /// </summary>
        [Fact]
        public void ExportOfAMultiNodeServerStreamsTheRawResults()
        {
            int sc = Subclient("s3core", multiNode: "1");
            Seed("s3core", Doc("s3a", "one.txt", sc, 1), Doc("s3b", "two.txt", sc, 2));
            string req = SearchReq(sc);
            // {0} is the output type, and the request's children are nested inside searchReq.
            string export = "<SearchExportRequest><searchReq>" + req.Replace("<CVSearchReq>", "").Replace("</CVSearchReq>", "") + "</searchReq><outType>{0}</outType></SearchExportRequest>";
            // Output type 2 returns the raw JSON of the index server, with numFound.
            string xml = TestHost.Post("/SearchImpl/ExportSearchResults", string.Format(export, 2));
            Assert.Contains("\"numFound\":2", xml);
            Assert.Contains("two.txt", xml);
            Assert.Contains("two.txt", TestHost.Post("/SearchImpl/ExportSearchResults", string.Format(export, 0)));
            Assert.Contains("two.txt", TestHost.Post("/SearchImpl/ExportRawSearchResults", req));
            // An unknown output type is expected to produce this message, with its spelling as
            // written.
            Assert.Contains("Invalid ouput type [99]", TestHost.Send("/SearchImpl/ExportSearchResults", TestHost.Admin, string.Format(export, 99)).Content.ReadAsStringAsync().Result);
            int single = Subclient("s3single");
            // A subclient made with the default multiNode "0" cannot use raw export.
            Assert.Contains("supported only in cloud or cvsolr mode", TestHost.Send("/SearchImpl/ExportRawSearchResults", TestHost.Admin, SearchReq(single)).Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Checks the comparison of a subclient's items between two backup-time ranges.
        /// </summary>
        [Fact]
        public void CompareListsWhatChangedBetweenTheTwoBackupTimes()
        {
            int sc = Subclient("s4core", multiNode: "1");
            // The doubled braces survive string.Format as JSON braces. The id "{0}@{1}" makes each
            // backup time a separate document. "02:30" gives 150 seconds, "05:50" gives 350, and
            // "08:20" gives 500.
            string v = "{{\"id\":\"{0}@{1}\",\"CONTENTID\":\"{0}\",\"FILE_NAME\":\"{0}.txt\",\"BACKUPTIME\":\"1970-01-01T00:{1}Z\",\"CONTENT_HASH\":\"{2}\",\"APPID\":" + sc + ",\"DATA_TYPE\":1,\"CISTATE\":1}}";
            Seed("s4core", string.Format(v, "s4same", "02:30", "h1"), string.Format(v, "s4same", "05:50", "h1"), string.Format(v, "s4changed", "02:30", "h1"), string.Format(v, "s4changed", "05:50", "h2"),
                string.Format(v, "s4gone", "02:30", "h1"), string.Format(v, "s4new", "05:50", "h1"), string.Format(v, "s4later", "08:20", "h1"));
            string fields = "<queryParams><SearchParameters><param>RESPONSE_FIELD_LIST</param><value>CONTENTID,FILE_NAME,CONTENT_HASH,COMPARE_RESULT</value></SearchParameters></queryParams>";
            string search = "<searchReq>" + SearchReq(sc, fields).Replace("<CVSearchReq>", "").Replace("</CVSearchReq>", "") + "</searchReq>";
            // 150 falls in the first range (100 to 200) and 350 in the second (300 to 400); 500
            // falls in neither.
            string range = "<timeRange1><fromTime>100</fromTime><toTime>200</toTime></timeRange1><timeRange2><fromTime>300</fromTime><toTime>400</toTime></timeRange2>";
            string answer = TestHost.Send("/SearchImpl/CompareResults", TestHost.Admin, "<SearchExportRequest><compareReq>" + search + range + "</compareReq><outType>3</outType></SearchExportRequest>").Content.ReadAsStringAsync().Result;
            // s4same keeps hash h1, so it is absent. s4changed goes from h1 to h2 (MODIFIED).
            // s4gone exists only at 150 (DELETED) and s4new only at 350 (ADDED). s4later, at 500,
            // is outside both ranges. The order, the fields and the final EOF row are all compared
            // exactly.
            Assert.Equal("<string>{\"result-set\":{\"docs\":[{\"CONTENTID\":\"s4new\",\"FILE_NAME\":\"s4new.txt\",\"CONTENT_HASH\":\"h1\",\"COMPARE_RESULT\":\"ADDED\"},"
                + "{\"CONTENTID\":\"s4gone\",\"FILE_NAME\":\"s4gone.txt\",\"CONTENT_HASH\":\"h1\",\"COMPARE_RESULT\":\"DELETED\"},"
                + "{\"CONTENTID\":\"s4changed\",\"FILE_NAME\":\"s4changed.txt\",\"CONTENT_HASH\":\"h2\",\"COMPARE_RESULT\":\"MODIFIED\"},{\"EOF\":true,\"RESPONSE_TIME\":0}]}}</string>", answer);
            // Without the two time ranges, the route answers "Timerange missing".
            Assert.Contains("Timerange missing", TestHost.Send("/SearchImpl/CompareResults", TestHost.Admin, "<SearchExportRequest><compareReq>" + search + "</compareReq><outType>3</outType></SearchExportRequest>").Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Checks a streamed search: batches come back in order, the stream can be ended, and
        /// unknown streams give errors.
        /// </summary>
        [Fact]
        public void ACloudSearchStreamsItsResultsBatchByBatch()
        {
            int sc = Subclient("s2core");
            // Re-points the subclient's server row as a cloud archiver server with a success
            // status and client 2299, then refreshes the engine info so the search sees the
            // change.
            WebDbStore.Update("indexServer", new object[] { "cloudId", WebDbStore.IntValue("subclient", "cloudId", "id", sc) }, "url", "http://127.0.0.1:" + dmConf.GetSetting("IndexServerPort", ""), "serverType", "CVCloud_CEArchiver_e", "status", "e_OperationStatus_Success", "clientId", "2299");
            com.pelvevel.biz.common.AnalyticsEngineImpl.RefreshEngineInfo(com.pelvevel.biz.common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.STANDALONE_CONFIGRATION);
            Seed("s2core", Doc("s2a", "a.txt", sc, 1), Doc("s2b", "b.txt", sc, 2), Doc("s2c", "c.txt", sc, 3));
            // Page size 1 with USE_STREAMING_API makes each call return one of the three items.
            string first = TestHost.Post("/SearchImpl/Search", SearchReq(sc, "<queryParams><SearchParameters><param>USE_STREAMING_API</param><value>true</value></SearchParameters></queryParams>").Replace("<pageSize>10</pageSize>", "<pageSize>1</pageSize>"));
            Assert.Contains("<documentId>s2a</documentId>", first);
            // The stream id is read from the first response and sent with every later call.
            string id = System.Text.RegularExpressions.Regex.Match(first, "<streamResultsId>(\\w+)</streamResultsId>").Groups[1].Value;
            string idReq = "<SearchResultsIdRequest><id>" + id + "</id></SearchResultsIdRequest>";
            string second = TestHost.Post("/SearchImpl/GetNextSearchResults", idReq);
            Assert.Contains("<documentId>s2b</documentId>", second);
            Assert.DoesNotContain("s2c", second);
            string last = TestHost.Post("/SearchImpl/GetNextSearchResults", idReq);
            Assert.Contains("<documentId>s2c</documentId>", last);
            // The batch that holds the last item also carries error code 12801.
            Assert.Contains("<errorCode>12801</errorCode>", last);
            // Removes any errorCode 0, then asserts that no other error code is left.
            Assert.DoesNotContain("<errorCode>", TestHost.Post("/SearchImpl/EndReadSearchResults", idReq).Replace("<errorCode>0</errorCode>", ""));
            // After the stream is ended, reading it again gives 12803, as an unknown id does.
            Assert.Contains("<errorCode>12803</errorCode>", TestHost.Post("/SearchImpl/GetNextSearchResults", idReq));
            Assert.Contains("<errorCode>12803</errorCode>", TestHost.Post("/SearchImpl/GetNextSearchResults", "<SearchResultsIdRequest><id>no-such-stream</id></SearchResultsIdRequest>"));
            Assert.Contains("Cannot find StreamResultId no-such-stream", TestHost.Post("/SearchImpl/EndReadSearchResults", "<SearchResultsIdRequest><id>no-such-stream</id></SearchResultsIdRequest>"));
        }

        /// <summary>
        /// Checks the search query built for a directory user, and the failure for a subclient the
        /// user is not linked to.
        /// </summary>
        [Fact]
        public void SecuredSearchQueryLimitsTheDirectoryUserToItsSubclients()
        {
            int sc = Subclient("s8secured");
            WebDbStore.Insert("provider", "id", 70, "name", "s8dom", "serviceType", 2, "host", "127.0.0.1");
            // The user belongs to provider 70 through providerId, and its name carries the
            // provider's domain prefix.
            WebDbStore.Insert("user", "userId", 52, "userName", "s8dom\\s8user", "userGuid", "0D5B7C1E-5A5B-4C5D-8E5F-000000000052", "providerId", 70);
            WebDbStore.Insert("association", "userId", 52, "entityType", 7, "entityId", sc, "permissions", "13");
            string query = TestHost.Post("/SearchImpl/GetSecuredSearchQuery", "<SearchSecurityRequest><siteMode>3</siteMode><userName>s8dom\\s8user</userName><appType>29</appType><subClientId>" + sc + "</subClientId></SearchSecurityRequest>");
            // The query limits the search to the single associated subclient's APPID.
            Assert.Equal("<string>(APPID:(\"" + sc + "\"))</string>", query);
            int other = Subclient("s8other");
            // The other subclient has no association for this user, so the body is expected to
            // begin with the NoAssociatedClientsException type name.
            Assert.StartsWith("Pelvevel.InfoRetrieval.NoAssociatedClientsException", TestHost.Send("/SearchImpl/GetSecuredSearchQuery", TestHost.Admin, "<SearchSecurityRequest><siteMode>3</siteMode><userName>s8dom\\s8user</userName><appType>29</appType><subClientId>" + other + "</subClientId></SearchSecurityRequest>").Content.ReadAsStringAsync().Result);
        }
    }
}
