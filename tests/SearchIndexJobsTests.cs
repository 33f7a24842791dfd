/*
 * Drives the host's index write and index maintenance routes over HTTP with TestHost.Post and
 * checks their effects by reading the index cores back. Each test first registers its rows in
 * WebDbStore and then puts documents into cores of Program.IndexServer. Subclient wires a
 * subclient to a core named "core" plus its id, Seed writes documents straight into such a core,
 * and Docs reads it back. Map, Item and Req build the XML bodies the routes take. Each test keeps
 * to its own id range, so rows and cores of one test never meet those of another in the shared
 * "host" collection. Asynchronous routes are polled in bounded sleep loops before their results
 * are asserted.
 */
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.host;
using DM2WebDB;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;

namespace BackEnd.Tests
{
    /// <summary>The index write side and index maintenance jobs (S13 to S24 in shared/jobs.md), called through the host's routes.</summary>
    [Collection("host")]
    public class SearchIndexJobsTests
    {
        private readonly ITestOutputHelper output;
        public SearchIndexJobsTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>A subclient of its own cloud, whose file-system index server is a core of the index-server stand-in.</summary>
        private static List<JObject> Subclient(int id, string role = "FileSystem Index", int clientType = 21)
        {
            // The subclient's cloudId is its own id, and the indexServer row below is tied to it
            // by that same cloudId. Its clientId 4 is the value later requests send as
            // tranClientId and destinationClientId.
            WebDbStore.Insert("subclient", "id", id.ToString(), "clientId", "4", "name", "idx" + id, "appTypeId", "29", "cloudId", id.ToString(), "indexingClientType", clientType.ToString());
            // The url ends in "/core" plus the id, which is the core Docs reads, so what a route
            // writes through this server lands where the test looks for it.
            WebDbStore.Insert("indexServer", "cloudId", id.ToString(), "clientId", "3", "clientName", "indexserver", "hostName", "127.0.0.1", "engineName", "indexserver",
                "url", Program.IndexServer.BaseUrl + "/core" + id, "version", "11.36", "port", Program.IndexServer.Port.ToString(), "engineType", "1", "role", role);
            // Returns the core's current contents, read through Docs.
            return Docs(id);
        }

        private static List<JObject> Docs(int id)
        {
            // ToList builds a new list on each call, so a test calls Docs again after each post
            // instead of reusing an earlier list.
            return Program.IndexServer.GetCore("core" + id, true).Snapshot().ToList();
        }

        /// <summary>Documents put straight into the subclient's core: each a list of field, value pairs.</summary>
        private static void Seed(int id, params string[][] docs)
        {
            foreach (string[] fields in docs)
            {
                // A random id keeps seeded documents from clashing with each other. Tests find
                // their documents by CONTENTID, not by this id.
                JObject doc = new JObject { ["id"] = System.Guid.NewGuid().ToString() };
                // Fields are read in name, value pairs, and a trailing odd element is ignored. A
                // name given twice keeps its last value: the g-5 seed appends FILE_FOLDER "old"
                // after the shared "docs", so that document lands in folder old.
                for (int i = 0; i + 1 < fields.Length; i += 2)
                    doc[fields[i]] = fields[i + 1];
                // The document goes into the core directly, bypassing every host route, so it
                // carries only the fields listed here.
                Program.IndexServer.GetCore("core" + id, true).Add(doc);
            }
        }

        private static string Map(string element, params string[] props)
        {
            // Each name, value pair becomes one NameValueMap entry. With no pairs, the element
            // holds an empty nameValues.
            string values = "";
            for (int i = 0; i + 1 < props.Length; i += 2)
                values += "<NameValueMap><name>" + props[i] + "</name><value>" + props[i + 1] + "</value></NameValueMap>";
            // For example, Map("oldProperties", "FileName", "a.txt") gives
            // <oldProperties><nameValues><NameValueMap><name>FileName</name><value>a.txt</value></NameValueMap></nameValues></oldProperties>.
            return "<" + element + "><nameValues>" + values + "</nameValues></" + element + ">";
        }

        /// <summary>An item of an index request: its extra elements (guid, datatype, oldProperties, ...) and the custom properties to write.</summary>
        private static string Item(string elements, params string[] props)
        {
            // The extra elements come before customProperties. Item("") with no pairs yields an
            // item whose customProperties list is empty.
            return "<CVCentralIndexItem>" + elements + Map("customProperties", props) + "</CVCentralIndexItem>";
        }

        private static string Req(int subclient, params string[] items)
        {
            // The routes are given the target subclient only by appId/subclientId. The items are
            // concatenated in argument order inside indexItems.
            return "<CVCentralIndexItemReq><appId><subclientId>" + subclient + "</subclientId></appId><indexItems>" + string.Concat(items) + "</indexItems></CVCentralIndexItemReq>";
        }

        [Fact]
        public void InsertedItemsAreUpdatedAndSoftDeletedByTheirOldProperties()
        {
            // Registers subclient 1601 and its core1601.
            Subclient(1601);
            // Each custom property of an inserted item shows up as a field of the new document, as
            // the next assertion reads FileName back.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/InsertNewItems",
                Req(1601, Item("", "CONTENTID", "g-1", "FileName", "a.txt", "APPID", "1601"), Item("", "CONTENTID", "g-2", "FileName", "b.txt", "APPID", "1601"))));
            Assert.Equal(new[] { "a.txt", "b.txt" }, Docs(1601).Select(d => (string)d["FileName"]).OrderBy(n => n));
            // The update finds its target by the oldProperties match FileName = a.txt and adds Tag
            // to it. The b.txt document keeps no Tag.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/UpdateItems", Req(1601, Item(Map("oldProperties", "FileName", "a.txt"), "Tag", "hot"))));
            // A datatype 1 delete addresses the item by CONTENTID in oldProperties. The document
            // stays in the core, and the assertions below show it gains CISTATE and DATE_DELETED.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/DeleteItems", Req(1601, Item("<datatype>1</datatype>" + Map("oldProperties", "CONTENTID", "g-2")))));
            JObject a = Docs(1601).Single(d => (string)d["CONTENTID"] == "g-1"), b = Docs(1601).Single(d => (string)d["CONTENTID"] == "g-2");
            Assert.Equal("hot", (string)a["Tag"]);
            // g-1 was never deleted, so it carries no CISTATE. g-2 has no Tag, which shows the
            // update touched only the a.txt document.
            Assert.Null(a["CISTATE"]);
            Assert.Null(b["Tag"]);
            Assert.NotNull(b["CISTATE"]);
            Assert.NotNull(b["DATE_DELETED"]);
            // A datatype 4 delete with no itemPath is refused. The collect test sends the same
            // datatype with an itemPath and succeeds.
            Assert.Contains("item path is missing", TestHost.Post("/SearchImpl/DeleteItems", Req(1601, Item("<datatype>4</datatype>"))));
            // A restore names the item by guid alone, and the next assertion shows its CISTATE set
            // back to "1".
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/RestoreDeletedItems", Req(1601, Item("<guid>g-2</guid><datatype>1</datatype>"))));
            Assert.Equal("1", (string)Docs(1601).Single(d => (string)d["CONTENTID"] == "g-2")["CISTATE"]);
            // These fields are shared by the three seeds below, so all of them sit at folder docs
            // with file name c.txt unless a later pair overrides one.
            string[] path = { "APPID", "1601", "CISTATE", "1", "FILE_FOLDER", "docs", "FILE_NAME", "c.txt" };
            // g-3 and g-4 both sit at docs/c.txt. g-5 is moved to old/c.txt by its repeated
            // FILE_FOLDER.
            Seed(1601, path.Concat(new[] { "CONTENTID", "g-3" }).ToArray(), path.Concat(new[] { "CONTENTID", "g-4" }).ToArray(),
                path.Concat(new[] { "CONTENTID", "g-5", "FILE_FOLDER", "old" }).ToArray());
            // Soft-deletes g-4 and g-5, which leaves g-3 as a live item at docs/c.txt.
            TestHost.Post("/SearchImpl/DeleteItems", Req(1601, Item("<datatype>1</datatype>" + Map("oldProperties", "CONTENTID", "g-4")),
                Item("<datatype>1</datatype>" + Map("oldProperties", "CONTENTID", "g-5"))));
            // Restoring g-4 is refused because the live g-3 already holds docs/c.txt.
            Assert.Contains("existing item with this path", TestHost.Post("/SearchImpl/RestoreDeletedItems", Req(1601, Item("<guid>g-4</guid><datatype>1</datatype>"))));
            // A live c.txt in another folder does not hold the path of the deleted old\c.txt.
            Assert.Contains("<errorCode>0</errorCode>",
                TestHost.Post("/SearchImpl/RestoreDeletedItems", Req(1601, Item("<guid>g-5</guid><datatype>1</datatype>"))));
            // The restored g-5 carries CISTATE "1", as g-2 did.
            Assert.Equal("1", (string)Docs(1601).Single(d => (string)d["CONTENTID"] == "g-5")["CISTATE"]);
            // A move of an item named by its guid alone, with no path and no parent, writes only its custom properties.
            Seed(1601, new[] { "CONTENTID", "g-6", "APPID", "1601", "CISTATE", "1", "CI_URL", "\\docs\\d.txt" });
            // UpdatePath names g-6 only by guid, with no itemPath or parent element, and sends one
            // custom property.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/UpdatePath", Req(1601, Item("<guid>g-6</guid>", "Stage", "final"))));
            // Documents without Stage render as a leading space followed by their URL, so only g-6
            // starts with "final". Its CI_URL keeps the seeded value.
            Assert.Equal("final \\docs\\d.txt", Docs(1601).Select(d => d["Stage"] + " " + d["CI_URL"]).Single(x => x.StartsWith("final")));
        }

        [Fact]
        public void CollectFileIsParsedIntoInsertsOfItsLines()
        {
            // Registers subclient 1701 for the line-based collect file.
            Subclient(1701);
            // The collect file is written under TestSettings.Folder and handed to the route by
            // path.
            string file = System.IO.Path.Combine(TestSettings.Folder, "collect1701.txt");
            // Each line is a pipe-separated list of tagged values. The assertions below show what
            // each tag becomes: BAP becomes CONTENTID, ERP becomes CI_URL, and a CPRP name:value
            // pair becomes a field of that name.
            System.IO.File.WriteAllLines(file, new[] { "<ADD>|<BAP>c-1|<ERP>/data/c1.txt|<CPRP>Owner:ann", "<ADD>|<BAP>c-2|<ERP>/data/c2.txt|<CPRP>Owner:bob" });
            // The {0} slot takes either a collectPath, to start processing, or a transactionID, to
            // poll or end it.
            const string req = "<CVCentralIndexItemReq><appId><subclientId>1701</subclientId></appId><tranClientId>4</tranClientId>{0}</CVCentralIndexItemReq>";
            // ProcessCollect answers with a transactionID, which is captured by regex. If the tag
            // is absent, the captured value is an empty string.
            string tran = System.Text.RegularExpressions.Regex.Match(TestHost.Post("/SearchImpl/ProcessCollect", string.Format(req, "<collectPath>" + file + "</collectPath>")), "<transactionID>(.*)</transactionID>").Groups[1].Value;
            string poll = "";
            // Polls at most 100 times at 50 ms each, about five seconds, and stops as soon as the
            // status is ProcessDone.
            for (int i = 0; i < 100 && !poll.Contains("<status>ProcessDone</status>"); i++)
            {
                System.Threading.Thread.Sleep(50);
                poll = TestHost.Post("/SearchImpl/PollCollectStatus", string.Format(req, "<transactionID>" + tran + "</transactionID>"));
            }
            // processed 2 equals the two lines written to the file.
            Assert.Contains("<processed>2</processed>", poll);
            // Each document is rendered as URL, owner and CONTENTID, then sorted so the comparison
            // does not depend on the order the core keeps.
            Assert.Equal(new[] { "/data/c1.txt ann c-1", "/data/c2.txt bob c-2" }, Docs(1701).Select(d => d["CI_URL"] + " " + d["Owner"] + " " + d["CONTENTID"]).OrderBy(x => x));
            // This datatype 4 delete names a folder path with backslashes. The next assertion
            // shows it soft-deletes both items, whose CI_URL values use forward slashes.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/DeleteItems", Req(1701, Item("<datatype>4</datatype><itemPath>\\data\\</itemPath>"))));
            Assert.All(Docs(1701), d => Assert.NotNull(d["DATE_DELETED"]));
            // Ending the transaction answers with an empty response element.
            Assert.Equal("<CVCentralIndexItemResp />", TestHost.Post("/SearchImpl/DeleteCollectResponse", string.Format(req, "<transactionID>" + tran + "</transactionID>")));
            // The modifiedCollectPath reported by the last poll no longer exists once the
            // transaction has ended.
            Assert.False(System.IO.File.Exists(System.Text.RegularExpressions.Regex.Match(poll, "<modifiedCollectPath>(.*)</modifiedCollectPath>").Groups[1].Value));
            // A collectPath naming no file is reported in the response rather than queued.
            Assert.Contains("Collect file does not exist", TestHost.Post("/SearchImpl/ProcessCollect", string.Format(req, "<collectPath>" + file + ".missing</collectPath>")));
            // A live-crawl action log (length-prefixed message XML records): the file's PARENT_GUID is its folder's raw CV_OBJECT_GUID.
            Subclient(1702, "EDGE Drive", 34);
            // Builds one add command. Its versionGuid is "v-" plus the object guid, so "o-file"
            // gets "v-o-file", which differs from the value asserted as PARENT_GUID below.
            string Fs(string path, string obj, string parent, int flags) => "<IdxCommand><cmdType>EIdxAddCommand</cmdType><item><fsItem><path>" + path
                + "</path><versionGuid>v-" + obj + "</versionGuid><objectGuid>" + obj + "</objectGuid><parentGuid>" + parent + "</parentGuid><flags>" + flags
                + "</flags></fsItem><isfsItemSet>true</isfsItemSet></item></IdxCommand>";
            // The first record is a header. The second lists a folder /live, with parent o-root
            // and flags 1, and a file /live/f.txt, with parent o-dir and flags 0.
            string[] records = { "<LogHeader><streamInfo><bkpType>4096</bkpType><backupSetGUID>bs-1702</backupSetGUID><dbInfo /></streamInfo></LogHeader>",
                "<IdxCommandList><commands>" + Fs("/live", "o-dir", "o-root", 1) + Fs("/live/f.txt", "o-file", "o-dir", 0) + "</commands></IdxCommandList>" };
            string log = System.IO.Path.Combine(TestSettings.Folder, "live1702.al");
            // Each record is encoded as UTF-8 and prefixed by its length as a 4-byte big-endian
            // integer. HostToNetworkOrder reorders the value, and GetBytes then writes it in host
            // order. A 300-byte record, for example, is prefixed by 00 00 01 2C.
            System.IO.File.WriteAllBytes(log, records.Select(System.Text.Encoding.UTF8.GetBytes)
                .SelectMany(b => System.BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(b.Length)).Concat(b)).ToArray());
            // Unlike the first collect, this request adds collectType Type2 next to the path.
            string live = "<collectPath>" + log + "</collectPath><collectType>Type2</collectType>";
            // Replace swaps the subclientId 1701 in the template for 1702. No transaction is
            // polled here; the test waits on the core's contents instead.
            TestHost.Post("/SearchImpl/ProcessCollect", string.Format(req.Replace("1701", "1702"), live));
            // Waits up to 100 times 50 ms for two documents, one per add command in the log.
            for (int i = 0; i < 100 && Docs(1702).Count < 2; i++)
                System.Threading.Thread.Sleep(50);
            // The file's PARENT_GUID is o-dir, the folder's objectGuid, and not its versionGuid
            // v-o-dir.
            Assert.Equal("o-dir", (string)Docs(1702).Single(d => (string)d["CV_OBJECT_GUID"] == "o-file")["PARENT_GUID"]);
        }

        [Fact]
        public void RetentionPurgesTheItemsMatchingEveryRuleOfARule()
        {
            Subclient(1801);
            // Three items, each with an Owner and a Kind.
            TestHost.Post("/SearchImpl/InsertNewItems", Req(1801, Item("", "CONTENTID", "r-1", "Owner", "ann", "Kind", "tmp"), Item("", "CONTENTID", "r-2", "Owner", "ann", "Kind", "doc"), Item("", "CONTENTID", "r-3", "Owner", "bob", "Kind", "tmp")));
            // Two rules, each an item listing conditions. The opType is slipped in right after
            // appId. Tracing the rules: r-1 meets both fields of the first rule, r-2 fails the
            // first on Kind and the second on Owner, and r-3 fails the second on Kind, so only r-1
            // is purged.
            string purge = Req(1801, Item("", "Owner", "ann", "Kind", "tmp"), Item("", "Owner", "bob", "Kind", "doc")).Replace("</appId>", "</appId><opType>ATOMIC_PURGE_BY_RULES</opType>");
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/ProcessRetentionRules", purge));
            // The purged item is gone from the core, not merely marked as deleted items are.
            Assert.Equal(new[] { "r-2", "r-3" }, Docs(1801).Select(d => (string)d["CONTENTID"]).OrderBy(x => x));
            // A request whose only rule has no properties is refused, and the next assertion shows
            // nothing was removed.
            Assert.Contains("No rules specified", TestHost.Post("/SearchImpl/ProcessRetentionRules", Req(1801, Item("")).Replace("</appId>", "</appId><opType>ATOMIC_PURGE_BY_RULES</opType>")));
            Assert.Equal(2, Docs(1801).Count);
        }

        [Fact]
        public void TeamsIndexRetentionHidesTheListedTeamsItemsDeletedBeforeTheDays()
        {
            // Role and client type 30 for this subclient.
            Subclient(1802, "Teams Index", 30);
            // appTypeId is set to 1004, the appType the retention request below names.
            WebDbStore.Update("subclient", new object[] { "id", "1802" }, "appTypeId", "1004");
            // t-3 is deleted now, well inside the 30-day window. t-1 and t-2 were deleted long
            // before it.
            string now = System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            // t-1 and t-3 belong to team-a and t-2 to team-b. All three are deleted and visible.
            Seed(1802, new[] { "CONTENTID", "t-1", "TEAMS_GUID", "team-a", "DATE_DELETED", "2020-01-01T00:00:00Z", "CISTATE", "3334", "IS_VISIBLE", "true", "APPID", "1802" },
                new[] { "CONTENTID", "t-2", "TEAMS_GUID", "team-b", "DATE_DELETED", "2020-01-01T00:00:00Z", "CISTATE", "3334", "IS_VISIBLE", "true", "APPID", "1802" },
                new[] { "CONTENTID", "t-3", "TEAMS_GUID", "team-a", "DATE_DELETED", now, "CISTATE", "3334", "IS_VISIBLE", "true", "APPID", "1802" });
            // The stored retention info for subclient 1802 keeps 30 days and lists TEAM-A in upper
            // case. Since t-1, which holds team-a, is hidden below, the match is made without
            // regard to case.
            WebDbStore.Insert("retentionInfo", "subclientId", "1802", "xml", "<GetIdxRetentionInfoResp><idxRetentionInfoResp><subclient><subclientId>1802</subclientId></subclient><objectLists><IdxRetentionInfo>"
                + "<policy><cloudAppPolicy><retentionPolicy><type>DELETE_FILES_OLDER_THAN_X_DAYS</type><numOfDaysForMediaPruning>30</numOfDaysForMediaPruning></retentionPolicy></cloudAppPolicy></policy>"
                + "<objectIds><string>TEAM-A</string></objectIds></IdxRetentionInfo></objectLists></idxRetentionInfoResp></GetIdxRetentionInfoResp>");
            // indexServerClientId 3 is the clientId of the index-server rows Subclient writes.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/ProcessIdxRetentionRules", "<IdxRetentionReq><indexServerClientId>3</indexServerClientId><appType>1004</appType></IdxRetentionReq>"));
            // Only t-1 is both listed and older than 30 days, so it alone is hidden with
            // RETENTION_TYPE 0. t-2 belongs to an unlisted team, and t-3 is too recent; the
            // trailing space shows they have no RETENTION_TYPE. All three documents remain in the
            // core.
            Assert.Equal(new[] { "t-1 false 0", "t-2 true ", "t-3 true " }, Docs(1802).Select(d => d["CONTENTID"] + " " + d["IS_VISIBLE"] + " " + d["RETENTION_TYPE"]).OrderBy(x => x));
            // appType 29, the default appTypeId that Subclient writes, is refused by this route.
            Assert.Contains("Unsupported appType", TestHost.Post("/SearchImpl/ProcessIdxRetentionRules", "<IdxRetentionReq><indexServerClientId>3</indexServerClientId><appType>29</appType></IdxRetentionReq>"));
        }

        [Fact]
        public void ThumbnailIsTheStoredImageOfTheDocument()
        {
            // Bytes 1,2,3 encode as AQID and bytes 9,8 as CQg=, which are the bodies expected
            // below.
            Seed(1401, new[] { "CONTENTID", "p-1", "content", "quarterly tax report", "thumbnailimage", System.Convert.ToBase64String(new byte[] { 1, 2, 3 }) },
                new[] { "CONTENTID", "p-2", "content", "minutes", "thumbnailimage", System.Convert.ToBase64String(new byte[] { 9, 8 }) });
            const string req = "<SearchIndexPreviewRequest><mode>0</mode><docid>{0}</docid><cloudId>1</cloudId></SearchIndexPreviewRequest>";
            Assert.Equal("<base64Binary>AQID</base64Binary>", TestHost.Post("/ViewSourceWrapper/GetThumbnail", string.Format(req, "p-1")));
            Assert.Equal("<base64Binary>CQg=</base64Binary>", TestHost.Post("/ViewSourceWrapper/GetThumbnail", string.Format(req, "p-2")));
            // An unknown docid yields an empty body rather than an error element.
            Assert.Equal("", TestHost.Post("/ViewSourceWrapper/GetThumbnail", string.Format(req, "p-404")));
        }

        [Fact]
        public void BulkDeleteBySearchSoftDeletesTheFilesOfThePermittedSubclient()
        {
            // Two subclients of client type 19. Only the first gets an association row for user 1.
            Subclient(2201, "Exchange Index", 19);
            Subclient(2202, "Exchange Index", 19);
            // The association ties user 1 to entity 2201 alone. 2202 has no such row, and its
            // delete is refused below with "No associated clients".
            WebDbStore.Insert("association", "entityType", "7", "userId", "1", "entityId", "2201", "permissions", "0;13");
            // d-1 has DATA_TYPE 1 and d-2 has DATA_TYPE 5.
            Seed(2201, new[] { "CONTENTID", "d-1", "APPID", "2201", "DATA_TYPE", "1", "CISTATE", "1" }, new[] { "CONTENTID", "d-2", "APPID", "2201", "DATA_TYPE", "5", "CISTATE", "1" });
            // The token is "del-" plus the app id. The status queries below use that same token to
            // look the operation up.
            const string req = "<SearchIndexTokenRequest><token>del-{0}</token><operation><opType>DELETE</opType><searchReq><mode>ADMIN</mode><advSearchGrp><galaxyFilter><CVGalaxySecurityGroup><appIdList><int>{0}</int></appIdList></CVGalaxySecurityGroup></galaxyFilter></advSearchGrp></searchReq></operation></SearchIndexTokenRequest>";
            const string status = "<SearchIndexTokenRequest><token>{0}</token></SearchIndexTokenRequest>";
            // Only d-1 is deleted. d-2, with DATA_TYPE 5, keeps CISTATE 1, while d-1 now holds
            // 3334.
            Assert.Contains("<updatedRows>1</updatedRows>", TestHost.Post("/IndexOperationDeleteImpl/PerformIndexOperation", string.Format(req, 2201)));
            Assert.Equal(new[] { "d-1 3334", "d-2 1" }, Docs(2201).Select(d => d["CONTENTID"] + " " + d["CISTATE"]).OrderBy(x => x));
            Assert.Contains("<status>ProcessDone</status>", TestHost.Post("/SearchImpl/GetIndexOperationStatus", string.Format(status, "del-2201")));
            Seed(2202, new[] { "CONTENTID", "d-3", "APPID", "2202", "DATA_TYPE", "1" });
            // Without an association, 2202's delete is refused, d-3 keeps no CISTATE, and its
            // token reports ProcessFailed.
            Assert.Contains("No associated clients", TestHost.Post("/IndexOperationDeleteImpl/PerformIndexOperation", string.Format(req, 2202)));
            Assert.Null(Docs(2202).Single()["CISTATE"]);
            Assert.Contains("<status>ProcessFailed</status>", TestHost.Post("/SearchImpl/GetIndexOperationStatus", string.Format(status, "del-2202")));
            // A token never used reports NoRecordsFound.
            Assert.Contains("<status>NoRecordsFound</status>", TestHost.Post("/SearchImpl/GetIndexOperationStatus", string.Format(status, "no-such-token")));
        }

        [Fact]
        public void SearchAndUpdateTagsTheDocumentsTheSearchFinds()
        {
            Subclient(2401);
            Seed(2401, new[] { "CONTENTID", "s-1", "Owner", "ann" }, new[] { "CONTENTID", "s-2", "Owner", "ann" }, new[] { "CONTENTID", "s-3", "Owner", "bob" });
            // The request names the core URL directly, takes its query through {0}, and sets tag
            // ids 7 and 8.
            string update = "<ciServers><CIServer><cIServerURL>" + Program.IndexServer.BaseUrl + "/core2401</cIServerURL></CIServer></ciServers><searchParams>{0}</searchParams>"
                + "<updateFields><updateTagIds><tagIds><int>7</int><int>8</int></tagIds></updateTagIds></updateFields>";
            // The query matches the two documents sharing that owner, and both are updated.
            Assert.Contains("<numFound>2</numFound><numUpdated>2</numUpdated>", TestHost.Post("/SearchImpl/DoSearchAndUpdate", "<SearchAndUpdateReq>" + string.Format(update, "q=Owner:ann") + "</SearchAndUpdateReq>"));
            // TAGID is an array, joined with commas. s-3 has none, so the empty JArray fallback
            // renders as nothing.
            Assert.Equal(new[] { "s-1 7,8", "s-2 7,8", "s-3 " }, Docs(2401).Select(d => d["CONTENTID"] + " " + string.Join(",", d["TAGID"] ?? new JArray())).OrderBy(x => x));
            // The same update started as an asynchronous task, whose taskId is captured by regex.
            string task = System.Text.RegularExpressions.Regex.Match(TestHost.Post("/SearchImpl/BeginAsyncTask",
                "<AsyncTaskReq><taskType>SEARCH_AND_UPDATE_FOR_USER</taskType><searchAndUpdateReq>" + string.Format(update, "q=Owner:bob") + "</searchAndUpdateReq></AsyncTaskReq>"), "<taskId>(.*)</taskId>").Groups[1].Value;
            string poll = "";
            // Polls at most 100 times at 20 ms each until the task reports COMPLETED.
            for (int i = 0; i < 100 && !poll.Contains("<state>COMPLETED</state>"); i++)
            {
                System.Threading.Thread.Sleep(20);
                poll = TestHost.Post("/SearchImpl/PollAsyncTaskStatus", "<AsyncTaskReq><taskId>" + task + "</taskId></AsyncTaskReq>");
            }
            Assert.Contains("<numFound>1</numFound><numUpdated>1</numUpdated>", poll);
            // EndAsyncTask still reports the final state. Afterwards the task id is unknown to
            // PollAsyncTaskStatus.
            Assert.Contains("<state>COMPLETED</state>", TestHost.Post("/SearchImpl/EndAsyncTask", "<AsyncTaskReq><taskId>" + task + "</taskId></AsyncTaskReq>"));
            Assert.Contains("Invalid task id", TestHost.Post("/SearchImpl/PollAsyncTaskStatus", "<AsyncTaskReq><taskId>" + task + "</taskId></AsyncTaskReq>"));
            Assert.Equal("7,8", string.Join(",", Docs(2401).Single(d => (string)d["CONTENTID"] == "s-3")["TAGID"]));
            // Sends tag 9 alone for s-3.
            TestHost.Post("/SearchImpl/DoSearchAndUpdate", "<SearchAndUpdateReq>" + string.Format(update, "q=CONTENTID:s-3").Replace("<int>7</int><int>8</int>", "<int>9</int>") + "</SearchAndUpdateReq>");
            // s-3 ends with 7,8,9, so the new tag is appended to the existing ones and does not
            // replace them.
            Assert.Equal("7,8,9", string.Join(",", Docs(2401).Single(d => (string)d["CONTENTID"] == "s-3")["TAGID"]));
            // An empty searchParams is refused when the task is begun.
            Assert.Contains("searchParams is not set", TestHost.Post("/SearchImpl/BeginAsyncTask", "<AsyncTaskReq><taskType>SEARCH_AND_UPDATE_FOR_USER</taskType><searchAndUpdateReq>" + string.Format(update, "") + "</searchAndUpdateReq></AsyncTaskReq>"));
        }

        [Fact]
        public void ImportIndexMergesTheSourceSearchIntoTheDestination()
        {
            // 2301 is the destination of the import and 2302 the source.
            Subclient(2301);
            Subclient(2302);
            // One role row that both clouds are linked to by the loop below.
            WebDbStore.Insert("roleMaster", "roleId", "2301", "roleName", "FileSystem Index", "roleVersion", "FileSystem Index 1.0", "hidden", "0");
            foreach (string cloud in new[] { "2301", "2302" })
            {
                // Each cloud gets a cloud row, a role link, and an index-server status and
                // collection name matching its core.
                WebDbStore.Insert("cloud", "cloudId", cloud, "name", "import" + cloud, "pseudoClientId", "3", "status", "e_OperationStatus_Success");
                WebDbStore.Insert("cloudRole", "cloudId", cloud, "roleId", "2301");
                WebDbStore.Update("indexServer", new object[] { "cloudId", cloud }, "status", "e_OperationStatus_Success", "collections", "core" + cloud);
            }
            // The destination's index server gets a serverType and a URL of the server root, with
            // no "/core" path.
            WebDbStore.Update("indexServer", new object[] { "cloudId", "2301" }, "serverType", "CVCloud_CEArchiver_e", "url", "http://127.0.0.1:" + Program.IndexServer.Port);
            // Gives user 1 an association on the source, 2302.
            WebDbStore.Insert("association", "entityType", "7", "userId", "1", "entityId", "2302", "permissions", "13");
            // i-1 and i-2 have DATA_TYPE 1 and CISTATE 1. i-3 has DATA_TYPE 5 and no CISTATE, and
            // it is not among the copies asserted below.
            Seed(2302, new[] { "CONTENTID", "i-1", "APPID", "2302", "DATA_TYPE", "1", "Owner", "ann", "CV_TURBO_GUID", "t1", "CISTATE", "1" }, new[] { "CONTENTID", "i-2", "APPID", "2302", "DATA_TYPE", "1", "Owner", "bob", "CV_TURBO_GUID", "t2", "CISTATE", "1" },
                new[] { "CONTENTID", "i-3", "APPID", "2302", "DATA_TYPE", "5", "Owner", "bob", "CV_TURBO_GUID", "t3" });
            // MERGE import into app 2301. The {0} slot takes the source searchReq.
            const string req = "<CVImportIndexReq><destinationAppId>2301</destinationAppId><destinationClientId>4</destinationClientId><importOpType>MERGE</importOpType>{0}</CVImportIndexReq>";
            const string source = "<searchReq><mode>ADMIN</mode><userInformation><userGuid>5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11</userGuid></userInformation><advSearchGrp><galaxyFilter><CVGalaxySecurityGroup><appIdList><int>2302</int></appIdList></CVGalaxySecurityGroup></galaxyFilter></advSearchGrp></searchReq>";
            // With no searchReq, the import is refused and the destination stays empty.
            Assert.Contains("Search request is invalid", TestHost.Post("/SearchImpl/PerformImportIndexOperation", string.Format(req, "")));
            Assert.Empty(Docs(2301));
            Assert.Equal("<CVImportIndexResp />", TestHost.Post("/SearchImpl/PerformImportIndexOperation", string.Format(req, source)));
            // A copy's CONTENTID is the source app id, "!", the CV_TURBO_GUID, "_" and the
            // destination app id, for example 2302!t1_2301. APPID becomes 2301, and Owner is
            // carried over.
            Assert.Equal(new[] { "2302!t1_2301 2301 ann", "2302!t2_2301 2301 bob" }, Docs(2301).Select(d => d["CONTENTID"] + " " + d["APPID"] + " " + d["Owner"]).OrderBy(x => x));
            // A new source item, added after the merge, for the resume to pick up.
            Seed(2302, new[] { "CONTENTID", "i-4", "APPID", "2302", "DATA_TYPE", "1", "Owner", "cat", "CV_TURBO_GUID", "t4", "CISTATE", "1" });
            // RESUME with a job token and a resume mark runs the same source search again.
            Assert.Equal("<CVImportIndexResp />", TestHost.Post("/SearchImpl/PerformImportIndexOperation", string.Format(req, source)
                .Replace("<importOpType>MERGE</importOpType>", "<importJobToken>t-2301</importJobToken><importOpType>RESUME</importOpType><resumeJobMark>m-1</resumeJobMark>")));
            // Three copies, not five: t1 and t2 are not duplicated, and every copy now carries
            // INDEXCOPY_SRC_APPID 2302.
            string[] copied = { "2302!t1_2301 2301 ann 2302", "2302!t2_2301 2301 bob 2302", "2302!t4_2301 2301 cat 2302" };
            Assert.Equal(copied, Docs(2301).Select(d => d["CONTENTID"] + " " + d["APPID"] + " " + d["Owner"] + " " + d["INDEXCOPY_SRC_APPID"]).OrderBy(x => x));
            // End copies nothing: the destination stays as the resume left it.
            Assert.Equal("<CVImportIndexResp />", TestHost.Post("/SearchImpl/PerformImportIndexOperation", string.Format(req, "")
                .Replace("<importOpType>MERGE</importOpType>", "<importJobToken>t-2301</importJobToken><importOpType>End</importOpType>")));
            Assert.Equal(copied, Docs(2301).Select(d => d["CONTENTID"] + " " + d["APPID"] + " " + d["Owner"] + " " + d["INDEXCOPY_SRC_APPID"]).OrderBy(x => x));
        }

        [Fact]
        public void SensitiveEntitiesAreTheEntityFieldsOfTheDocument()
        {
            // Datasource 1501 and its collection name the core redact1501, which receives the
            // documents below.
            WebDbStore.Insert("datasource", "ci_id", "1501", "ci_name", "redact1501", "cloud_id", "1501", "ownerId", "1", "CoreId", "1501", "core_name", "redact1501", "actual_core_name", "redact1501");
            WebDbStore.Insert("collection", "coreId", "1501", "coreName", "redact1501", "actualCoreName", "redact1501", "cloudId", "1501", "datasourceId", "1501");
            // The analytics index server points at the server root, under engineName
            // analytics1501.
            WebDbStore.Insert("indexServer", "cloudId", "1501", "clientId", "3", "clientName", "indexserver", "hostName", "127.0.0.1", "engineName", "analytics1501",
                "url", "http://127.0.0.1:" + Program.IndexServer.Port, "version", "11.36", "port", Program.IndexServer.Port.ToString(), "engineType", "1", "status", "e_OperationStatus_Success");
            WebDbStore.Insert("cloud", "cloudId", "1501", "name", "analytics1501", "pseudoClientId", "3", "status", "e_OperationStatus_Success");
            // The role named Data Analytics is linked to cloud 1501 on the next line.
            WebDbStore.Insert("roleMaster", "roleId", "1501", "roleName", "Data Analytics", "roleVersion", "Data Analytics 1.0", "hidden", "0");
            WebDbStore.Insert("cloudRole", "cloudId", "1501", "roleId", "1501");
            // Runs after all the rows above are in place, before any route is called.
            com.pelvevel.biz.common.AnalyticsEngineImpl.RefreshEngineInfo(com.pelvevel.biz.common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.REVIEWSET);
            // doc-1 has two entity_ fields plus a title. doc-2 has one entity_ field.
            Program.IndexServer.GetCore("redact1501", true).Add(new JObject { ["id"] = "r1", ["contentid"] = "doc-1", ["entity_ssn"] = new JArray("123-45-6789"), ["entity_email"] = new JArray("a@b.com"), ["title"] = "x" });
            Program.IndexServer.GetCore("redact1501", true).Add(new JObject { ["id"] = "r2", ["contentid"] = "doc-2", ["entity_ssn"] = new JArray("987-65-4321") });
            const string req = "<SearchIndexSensitiveEntitiesRequest><datasourceId>{0}</datasourceId><documentId>doc-1</documentId></SearchIndexSensitiveEntitiesRequest>";
            // Only doc-1's entity_ field values come back, in field order, with the title left
            // out. The @ in a value is returned as %40.
            Assert.Equal("<ArrayOfString><string>123-45-6789</string><string>a%40b.com</string></ArrayOfString>", TestHost.Post("/OnlinePreviewRequestProcessor/ObtainSensitiveEntities", string.Format(req, 1501)));
            // Send is used with TestHost.Admin so the body can be read for datasource 1599, which
            // has no rows.
            Assert.Contains("Failed to obtain sensitive entities", TestHost.Send("/OnlinePreviewRequestProcessor/ObtainSensitiveEntities", TestHost.Admin, string.Format(req, 1599)).Content.ReadAsStringAsync().GetAwaiter().GetResult());
            // A fresh temporary folder, unique per run, holds the files to preview.
            string folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "share1501-" + System.Guid.NewGuid().ToString("N"))).FullName;
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "notes.txt"), "budget & notes");
            // The includedirectoriespath property points the datasource at that folder.
            WebDbStore.Insert("datasourceProp", "datasourceId", 1501, "name", "includedirectoriespath", "value", folder);
            const string preview = "<SearchIndexPreviewRequest><docid>doc-1</docid><datasourceId>1501</datasourceId><itemPath>{0}</itemPath></SearchIndexPreviewRequest>";
            string page = TestHost.Post("/OnlinePreviewRequestProcessor/processOnlinePreviewRequest", string.Format(preview, System.IO.Path.Combine(folder, "notes.txt")));
            // The preview is HTML wrapped in XML: the file's & becomes &amp; in the HTML, and the
            // HTML is escaped again, giving &amp;amp;.
            Assert.Contains("<preview>&lt;html&gt;&lt;head&gt;&lt;title&gt;notes.txt&lt;/title&gt;&lt;/head&gt;&lt;body&gt;&lt;pre&gt;budget &amp;amp; notes&lt;/pre&gt;", page);
            // A file outside the included folder yields NoContent.
            Assert.Contains("<errorCode>NoContent</errorCode>", TestHost.Post("/OnlinePreviewRequestProcessor/processOnlinePreviewRequest", string.Format(preview, "/etc/hostname")));
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "ssn.txt"), "ssn 123-45-6789 of ann");
            // Turns redaction on, names entity_ssn as the entity key, and adds one custom word to
            // redact.
            page = TestHost.Post("/OnlinePreviewRequestProcessor/processOnlinePreviewRequest", string.Format(preview.Replace("</itemPath>", "</itemPath><isRedactionEnabled>true</isRedactionEnabled><entityKeys><string>entity_ssn</string></entityKeys><customRedactKeys><string>ann</string></customRedactKeys>"), System.IO.Path.Combine(folder, "ssn.txt")));
            // Both the entity value stored on doc-1 and the custom word are replaced by
            // [REDACTED], and the rest of the text is kept.
            Assert.Contains("&lt;pre&gt;ssn [REDACTED] of [REDACTED]&lt;/pre&gt;", page);
        }

        [Fact]
        public void ReviewSetSearchFindsTheItemsOfTheReviewSet()
        {
            // Container 1301 carries the same userGuid that the search request sends.
            WebDbStore.Insert("container", "containerId", "1301", "containerGuid", "C0FFEE00-0000-4000-8000-000000001301", "containerName", "rs1301", "cloudId", "1301", "userGuid", "5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11");
            // The review-set index server points at the server root, under engineName
            // reviewset1301.
            WebDbStore.Insert("indexServer", "cloudId", "1301", "clientId", "3", "clientName", "indexserver", "hostName", "127.0.0.1", "engineName", "reviewset1301",
                "url", "http://127.0.0.1:" + Program.IndexServer.Port, "version", "11.36", "port", Program.IndexServer.Port.ToString(), "engineType", "1", "status", "e_OperationStatus_Success");
            WebDbStore.Insert("cloud", "cloudId", "1301", "name", "reviewset1301", "pseudoClientId", "3", "status", "e_OperationStatus_Success");
            WebDbStore.Insert("roleMaster", "roleId", "1301", "roleName", "Review Set", "roleVersion", "RSolr 1.0", "hidden", "0");
            WebDbStore.Insert("cloudRole", "cloudId", "1301", "roleId", "1301");
            // Called after all the rows are inserted, as in the sensitive-entities test.
            com.pelvevel.biz.common.AnalyticsEngineImpl.RefreshEngineInfo(com.pelvevel.biz.common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.REVIEWSET);
            // The core holds one document for container 1301 and one for container 1302.
            Program.IndexServer.GetCore("rscore1301", true).Add(new JObject { ["id"] = "rs1", ["CONTAINER_ID"] = "1301", ["contid"] = "1301", ["CONTENTID"] = "v-1", ["FileName"] = "a.txt" });
            Program.IndexServer.GetCore("rscore1301", true).Add(new JObject { ["id"] = "rs2", ["CONTAINER_ID"] = "1302", ["contid"] = "1302", ["CONTENTID"] = "v-2", ["FileName"] = "b.txt" });
            // Filters on CONTAINER_ID and asks for the first page of up to 10 results.
            const string req = "<CVSearchReq><userInformation><userGuid>5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11</userGuid></userInformation><advSearchGrp><commonFilter><CVSearchGroup><filter><filters><FieldValue><field>CONTAINER_ID</field><fieldValues><values><string>{0}</string></values></fieldValues></FieldValue></filters></filter></CVSearchGroup></commonFilter></advSearchGrp><searchProcessingInfo><pageSize>10</pageSize><resultOffset>0</resultOffset></searchProcessingInfo></CVSearchReq>";
            string found = TestHost.Post("/ReviewSetSearchImpl/Search", string.Format(req, 1301));
            Assert.Contains("<totalHits>1</totalHits>", found);
            Assert.Contains("<documentId>v-1</documentId>", found);
            // The document of container 1302 is not returned.
            Assert.DoesNotContain("v-2", found);
            Assert.Contains("<documentId>v-1</documentId>", TestHost.Post("/ReviewSetSearchImpl/FetchItemsForRestore", string.Format(req, 1301)));
            const string container = "<SearchIndexContainerRequest><container><containerId>1301</containerId><cloudId>1301</cloudId></container></SearchIndexContainerRequest>";
            // DeleteItems for container 1301 answers 0, and Commit answers true.
            Assert.Equal("<int>0</int>", TestHost.Post("/ReviewSetIndexStore/DeleteItems", container));
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/ReviewSetIndexStore/Commit", container));
            // After the delete and commit, only the document of container 1302 remains.
            Assert.Equal(new[] { "v-2" }, Program.IndexServer.GetCore("rscore1301", false).Snapshot().Select(d => (string)d["CONTENTID"]));
            // A request with no commonFilter is refused, whether advSearchGrp is empty or holds
            // only a galaxyFilter.
            Assert.Contains("Search request does not contain common-filter", TestHost.Post("/ReviewSetSearchImpl/Search", "<CVSearchReq><advSearchGrp /></CVSearchReq>"));
            Assert.Contains("Search request does not contain common-filter", TestHost.Post("/ReviewSetSearchImpl/Search",
                "<CVSearchReq><advSearchGrp><galaxyFilter><CVGalaxySecurityGroup><applicationType>FSARCHIVE</applicationType>"
                + "</CVGalaxySecurityGroup></galaxyFilter></advSearchGrp></CVSearchReq>"));
        }

        [Fact]
        public void ExchangeRepairKeepsTheNewestOfDuplicateFolders()
        {
            Subclient(1901, "Exchange Index", 19);
            // appTypeId 137 for the subclient to be repaired.
            WebDbStore.Update("subclient", new object[] { "id", "1901" }, "appTypeId", "137");
            // f-1 and f-2 are two folders of the same owner at the same LINKS path, with modified
            // times 100 and 200. f-3 sits at a different path.
            Seed(1901, new[] { "CONTENTID", "f-1", "APPID", "1901", "DATA_TYPE", "4", "CISTATE", "1", "IS_VISIBLE", "TRUE", "OWNER", "mbx-1", "LINKS", "{mbx-1}\\Inbox", "EMAIL_MODIFIED_TIME", "100" },
                new[] { "CONTENTID", "f-2", "APPID", "1901", "DATA_TYPE", "4", "CISTATE", "1", "IS_VISIBLE", "TRUE", "OWNER", "mbx-1", "LINKS", "{mbx-1}\\Inbox", "EMAIL_MODIFIED_TIME", "200" },
                new[] { "CONTENTID", "f-3", "APPID", "1901", "DATA_TYPE", "4", "CISTATE", "1", "IS_VISIBLE", "TRUE", "OWNER", "mbx-1", "LINKS", "{mbx-1}\\Sent", "EMAIL_MODIFIED_TIME", "100" });
            const string req = "<ExchangeIdxReparationReq><reparationType>0</reparationType>{0}</ExchangeIdxReparationReq>";
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/ProcessExchangeIdxReparation", string.Format(req, "<scInfo><ExchSubclientInfo><subclientId>1901</subclientId></ExchSubclientInfo></scInfo>")));
            // The older duplicate, f-1, is hidden with EXCH_IMPORT_STATUS 256. The newer f-2 and
            // the unique f-3 stay visible, and none of them gets a PARENT_GUID.
            Assert.Equal(new[] { "f-1 FALSE 256 ", "f-2 TRUE  ", "f-3 TRUE  " }, Docs(1901).Select(d => d["CONTENTID"] + " " + d["IS_VISIBLE"] + " " + d["EXCH_IMPORT_STATUS"] + " " + d["PARENT_GUID"]).OrderBy(x => x));
            // A request with no subclient is refused.
            Assert.Contains("SubclientId is missing", TestHost.Post("/SearchImpl/ProcessExchangeIdxReparation", string.Format(req, "")));
        }

        [Fact]
        public void DroppingADeletedExchangeSubclientRemovesOnlyItsItems()
        {
            Subclient(1803, "Exchange Index", 19);
            Subclient(1804, "Exchange Index", 19);
            // Subclient 1803 is marked deleted. 1804 is left in place.
            WebDbStore.Update("subclient", new object[] { "id", "1803" }, "deleted", "1");
            // All three documents go into core1803, but x-3 belongs to APPID 1804.
            Seed(1803, new[] { "CONTENTID", "x-1", "APPID", "1803" }, new[] { "CONTENTID", "x-2", "APPID", "1803" }, new[] { "CONTENTID", "x-3", "APPID", "1804" });
            const string req = "<SubClientIdxServerInfo><appId><subclientId>{0}</subclientId></appId><indexServers><listOfCIServer><CIServer><cIServerURL>{1}</cIServerURL><version>11.36</version><cloudID>{0}</cloudID></CIServer></listOfCIServer></indexServers></SubClientIdxServerInfo>";
            // Dropping 1803 removes only the documents whose APPID is 1803.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/DropSubclientItemsFromIndex", string.Format(req, 1803, Program.IndexServer.BaseUrl + "/core1803")));
            Assert.Equal("x-3", (string)Docs(1803).Single()["CONTENTID"]);
            // 1804 is not deleted, so the drop is refused, and its document in core1803 stays.
            Assert.Contains("is a valid subclient", TestHost.Post("/SearchImpl/DropSubclientItemsFromIndex", string.Format(req, 1804, Program.IndexServer.BaseUrl + "/core1803")));
            Assert.Single(Docs(1803));
        }

        [Fact]
        public void PreviewRetentionClearsThePreviewsOfAgedExchangeItems()
        {
            Subclient(1805, "Exchange Index", 19);
            // y-1 is visible with a preview. y-2 is hidden with a preview. y-3 is hidden with
            // none.
            Seed(1805, new[] { "CONTENTID", "y-1", "APPID", "1805", "IS_VISIBLE", "TRUE", "PREVIEW_PATH", "/p/y1" }, new[] { "CONTENTID", "y-2", "APPID", "1805", "IS_VISIBLE", "FALSE", "PREVIEW_PATH", "/p/y2" },
                new[] { "CONTENTID", "y-3", "APPID", "1805", "IS_VISIBLE", "FALSE" });
            Assert.Contains("<status>ProcessDone</status>", TestHost.Post("/SearchImpl/ProcessCIPreviewRetention", Req(1805, Item("", "CI_RETENTION_TYPE", "0"))));
            // Only the hidden y-2 loses its PREVIEW_PATH. The visible y-1 keeps it.
            Assert.Equal(new[] { "y-1 /p/y1", "y-2 ", "y-3 " }, Docs(1805).Select(d => d["CONTENTID"] + " " + d["PREVIEW_PATH"]).OrderBy(x => x));
            // The request must carry CI_RETENTION_TYPE among its custom properties.
            Assert.Contains("CI_RETENTION_TYPE is missing", TestHost.Post("/SearchImpl/ProcessCIPreviewRetention", Req(1805, Item("", "OTHER", "0"))));
        }

        [Fact]
        public void ExchangeIndexStatisticsSumTheVisibleMailOfEachSubclient()
        {
            foreach (int id in new[] { 2001, 2002 })
            {
                Subclient(id, "Exchange Index", 19);
                WebDbStore.Update("subclient", new object[] { "id", id.ToString() }, "appTypeId", "137");
            }
            // Every mail document has DATA_TYPE 2. App id, size, CI_STATUS and visibility vary.
            string[] Mail(string app, string size, string ci, string visible = "true") => new[] { "DATA_TYPE", "2", "APPID", app, "IS_VISIBLE", visible, "SIZEINKB", size, "CI_STATUS", ci };
            // core2001 also gets a document of APPID 2009, which is counted for neither subclient.
            Seed(2001, Mail("2001", "10", "1"), Mail("2001", "5", "1"), Mail("2001", "7", "0"), Mail("2001", "100", "1", "false"), Mail("2009", "50", "1"));
            Seed(2002, Mail("2002", "4", "1"));
            const string req = "<ExchangeIdxStatsReq><type>PER_SUBCLIENT</type>{0}<scInfo><SubClientEntity><subclientId>2001</subclientId></SubClientEntity><SubClientEntity><subclientId>2002</subclientId></SubClientEntity></scInfo></ExchangeIdxStatsReq>";
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/processExchangeIdxStatsReq", string.Format(req, "<clientId>2000</clientId><isclientIdSet>true</isclientIdSet>")));
            // The statistics are read back from spRequest rows with messageId 818007943. The last
            // row naming clientId 2000 is the one this request wrote.
            string written = WebDbStore.Select("spRequest", "messageId", 818007943).Select(r => WebDbStore.Str(r, "xml")).Last(x => x.Contains("<clientId>2000</clientId>"));
            // For 2001: the three visible docs of size 10, 5 and 7 give itemsIndexed 3. Two of
            // them have CI_STATUS 1, giving itemsContentIndexed 2. The sizes add to 10+5+7 = 22.
            // The hidden 100 and the APPID 2009 document are left out.
            Assert.Matches("<subclientId>2001</subclientId>\\s*<stat>\\s*<itemsIndexed>3</itemsIndexed>\\s*<itemsContentIndexed>2</itemsContentIndexed>\\s*<applicationSize>22</applicationSize>", written);
            Assert.Matches("<subclientId>2002</subclientId>\\s*<stat>\\s*<itemsIndexed>1</itemsIndexed>\\s*<itemsContentIndexed>1</itemsContentIndexed>\\s*<applicationSize>4</applicationSize>", written);
            // Without clientId, the request is refused.
            Assert.Contains("ClientId is missing.", TestHost.Post("/SearchImpl/processExchangeIdxStatsReq", string.Format(req, "")));
        }

        [Fact]
        public void TeamsIndexStatisticsCountTheLatestVersionOfEachVisibleItem()
        {
            Subclient(2003, "Teams Index", 30);
            WebDbStore.Update("subclient", new object[] { "id", "2003" }, "appTypeId", "1004");
            // This local Item shadows the class helper of the same name inside this test.
            string[] Item(string guid, string time, string size, string ci, string visible = "true") => new[] { "CV_OBJECT_GUID", guid, "BACKUPTIME", time, "APPID", "2003", "IS_VISIBLE", visible, "CISTATE", "1", "SIZEINKB", size, "CI_STATUS", ci };
            // o-1 has two versions, and the later one has size 8 and CI_STATUS 1. o-2 has size 3
            // and CI_STATUS 0. o-3 is hidden.
            Seed(2003, Item("o-1", "2024-01-01T00:00:00Z", "100", "0"), Item("o-1", "2024-02-01T00:00:00Z", "8", "1"), Item("o-2", "2024-01-01T00:00:00Z", "3", "0"), Item("o-3", "2024-01-01T00:00:00Z", "50", "1", "false"));
            const string req = "<PopulateIdxStatsReq><appType>1004</appType><isappTypeSet>true</isappTypeSet>{0}</PopulateIdxStatsReq>";
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/populateIdxStatsReq", string.Format(req, "<teamsIdxStatsReq><TeamsIdxStatsReq><subclientId>2003</subclientId><type>POPULATE_NORMAL</type></TeamsIdxStatsReq></teamsIdxStatsReq>")));
            string written = WebDbStore.Select("spRequest", "messageId", 818007943).Select(r => WebDbStore.Str(r, "xml")).Last(x => x.Contains("<subclientId>2003</subclientId>"));
            // Only o-1's latest version and o-2 count: 2 items, 1 content indexed, and size 8+3 =
            // 11. o-1's older version of size 100 is ignored.
            Assert.Matches("<itemsIndexed>2</itemsIndexed>\\s*<itemsContentIndexed>1</itemsContentIndexed>\\s*<applicationSize>11</applicationSize>", written);
            // Without a teamsIdxStatsReq, the request is refused with an error naming app type
            // 1004.
            Assert.Contains("not supported for app type [1004]", TestHost.Post("/SearchImpl/populateIdxStatsReq", string.Format(req, "")));
        }

        [Fact]
        public void SpaceReclamationRecordsTheItemsOfEachArchiveFileOfTheIndex()
        {
            Subclient(2101, "Exchange Index", 19);
            WebDbStore.Update("subclient", new object[] { "id", "2101" }, "appTypeId", "137");
            // Each document names an archive file and offset, backup job 7 unless given, and
            // COMMCELLNO 2.
            string[] Mail(string app, string afile, string offset, string visible, string job = "7") => new[] { "APPID", app, "BKPJOBID", job, "AFILEID", afile, "AFILEOFFSET", offset, "IS_VISIBLE", visible, "COMMCELLNO", "2" };
            Seed(2101, Mail("2101", "21011", "100", "true"), Mail("2101", "21011", "300", "false", "9"), Mail("2101", "21012", "50", "true"), Mail("2101", "21013", "10", "false"), Mail("2109", "21019", "5", "true"));
            // Only 21011 and 21012 get archiveFile rows. 21013 has none but is still recorded
            // below.
            WebDbStore.Insert("archiveFile", "id", "21011");
            WebDbStore.Insert("archiveFile", "id", "21012");
            const string req = "<StartSpaceReclamationReq><appType>{0}</appType><subclientId>2101</subclientId><indexServerClientId>3</indexServerClientId></StartSpaceReclamationReq>";
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchImpl/StartSpaceReclamation", string.Format(req, 137)));
            // Visible items count as valid and hidden ones as masked. 21011 has one of each and a
            // largest offset of 300. 21012 has one valid item at 50. 21013 has one masked item at
            // 10. The APPID 2109 document is not recorded.
            Assert.Equal(new[] { "21011 2 1 1 300 2", "21012 1 1 0 50 2", "21013 1 0 1 10 2" }, WebDbStore.Select("archiveFileIndex", "subclientId", 2101)
                .Select(r => string.Join(" ", new[] { "afileId", "totalItemsCount", "validItemsCount", "maskedItemsCount", "maxAfileOffset", "commcellNo" }.Select(c => WebDbStore.Str(r, c)))).OrderBy(x => x));
            // appType 29 is refused by this route.
            Assert.Contains("Unsupported appType [29]", TestHost.Post("/SearchImpl/StartSpaceReclamation", string.Format(req, 29)));
        }
    }
}
